/*
 * A console entry carrying text, an optional sprite and pickup bookkeeping (split source, template
 * id, count, sequence) used to merge repeated pickups. Assigning text or sprite stamps Time.time
 * into updatedTime, which the console row uses to time its fade. Clear resets every field so a
 * pooled instance can be reused.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	public class ConsoleItem_Default : IConsoleItem, IDataContainer
	{
		#region Variables

		[SerializeField]
		string
			_text = string.Empty;

		[SerializeField]
		Sprite
			_sprite;

		float _updatedTime;
		HashSet<string> mConsoles = new HashSet<string>();

		#endregion

		#region Properties

		public HashSet<string> consoles
		{
			get
			{
				return mConsoles;
			}
		}

		public Guid splitFrom{ get; set; }

		public Guid itemTemplateId { get; set; }

		public int itemCount{ get; set; }

		public int sequence{ get; set; }

		public Sprite sprite
		{
			get
			{
				return _sprite;
			}

			set
			{
				_sprite = value;
				updatedTime = Time.time;
			}
		}

		public virtual string text
		{
			get{ return _text; }

			set
			{
				_text = value;
				updatedTime = Time.time;
			}
		}

		public virtual float updatedTime
		{
			get
			{
				return _updatedTime;
			}

			set
			{
				_updatedTime = value;
			}
		}

		#endregion

		#region Constructor

		public ConsoleItem_Default()
		{
		}

		public ConsoleItem_Default(string text, Sprite sprite)
		{
			this.text = text;
			this.sprite = sprite;
		}

		#endregion

		#region Functions

		public virtual void Clear()
		{
			mConsoles.Clear();

			sequence = 0;
			sprite = null;
			// Written after the sprite reset, whose setter stamps Time.time, so a cleared item
			// ends with a timestamp of zero.
			_updatedTime = 0;
			splitFrom = Guid.Empty;
			itemTemplateId = Guid.Empty;
			itemCount = 0;
			_text = string.Empty;
		}

		#endregion
	}
}
