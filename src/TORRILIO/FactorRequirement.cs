/*
 * Models a requirement that a character's factor value lies in the half-open range [valueRange.x,
 * valueRange.y), and can optionally consume that factor. The description picks the satisfied or
 * unsatisfied localized format and passes it the stat key, the current value and both bounds.
 * Consume subtracts valueToConsume, minus any base requirement's amount, from the factor and point
 * containers that hold the factor.
 */
using System;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
[Serializable]
public class FactorRequirement : RequirementBase
{
	public Factor factorType;
	public float valueToConsume;
	public Vector2 valueRange = Vector2.zero;
	public string satisfiedFormat = "Requirement/Factor/Satisfied";
	public string unsatisfiedFormat = "Requirement/Factor/Unsatisfied";

	public override string GetDescription(Character character, RequirementBase _baseRequirement)
	{
		float factorValue;
		character.GetFactorValue(factorType, out factorValue);
		return LocalizationManager.instance.FormatLocalized(IsSatisfied(character, _baseRequirement) ? satisfiedFormat : unsatisfiedFormat,
			"Stats/" + factorType, factorValue.ToString("G"), valueRange.x.ToString("G"), valueRange.y.ToString("G"));
	}

	public override bool IsSameAs(RequirementBase _requirement)
	{
		FactorRequirement factorRequirement = _requirement as FactorRequirement;
		return factorRequirement != null && factorRequirement.factorType == factorType;
	}

	public override bool IsSatisfied(Character character, RequirementBase _baseRequirement)
	{
		if (!character)
			return false;
		
		// A None factor is always met, but the character check above still runs first.
		if (factorType == Factor.None)
			return true;
		
		float value;
		if (!character.GetFactorValue(factorType, out value))
			return false;
		
		// The upper bound is exclusive. With range (1, 10), a value of 1 passes and 10 fails, and
		// a range left at zero matches nothing.
		return (value >= valueRange.x && value < valueRange.y);
	}

	public override void Consume(Character character, RequirementBase _baseRequirement)
	{
		// This checks this instance's field; the local declared below shadows it.
		if (this.valueToConsume == 0)
			return;

		FactorRequirement baseFactor = _baseRequirement as FactorRequirement;
		float valueToConsume = this.valueToConsume;
		if (baseFactor != null)
		{
			// For example, this requirement consumes 5 and the base consumes 3, so 2 is taken. If
			// the base is larger, nothing is taken.
			valueToConsume -= baseFactor.valueToConsume;
		}
		if (valueToConsume < 0)
			return;

		// The amount is subtracted from each container that has the factor, so a factor held in
		// both loses it twice.
		if (character.factorContainer.HasValue(factorType))
		{
			character.factorContainer.AddValue(factorType, -valueToConsume);
		}
		if (character.pointContainer.HasValue(factorType))
		{
			character.pointContainer.AddValue(factorType, -valueToConsume);
		}
	}
}
}
