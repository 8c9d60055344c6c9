/*
 * Level-up event dialog. SetEvent compares the character's level factors at level-1 and at level,
 * and builds three newline-aligned columns: stat names, old values and new values. It skips
 * MaxEXP, factors with no value at the old level, and unchanged values. In detail mode, pre-play
 * hides the canvas while the main layout runs its own pre-play. Playing then waits without end
 * after the base animation, so the dialog stays open until closed, and closing it tells
 * EventManager that the popup is gone.
 */
namespace TORRILIO
{
    using System.Collections;
    using NorneFen;
    using NorneFen.GDK;
    using NorneFen.UI;
    using UnityEngine;

    public class UIDlgEventLevelUp : DlgEventAnimation
    {
        public Canvas canvas;

        [DataObservable]
        public int    level;

        [DataObservable]
        public string levelUpFactors;

        [DataObservable]
        public string levelUpOldValues;

        [DataObservable]
        public string levelUpNewVaules;

        [DataObservable]
        public bool   isDetail;

        /// <summary>
        /// Static, so shared by all instances; each SetEvent clears them by setting Length to 0.
        /// </summary>
        static System.Text.StringBuilder sbFactor    = new System.Text.StringBuilder();
        static System.Text.StringBuilder sbOldValue  = new System.Text.StringBuilder();
        static System.Text.StringBuilder sbNewValue  = new System.Text.StringBuilder();

        protected override IEnumerator ProcessPrePlayEvent()
        {
            if (isDetail == false)
                yield break;

            if (canvas)
                canvas.enabled = false;

            if (UIMainLayout.instance)
                yield return UIMainLayout.instance.ProcessPrePlayEvent();

            if (canvas)
                canvas.enabled = true;
        }

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            if (isDetail)
            {
                EventManager.instance.OnClosePopupEvent();
            }
        }

        public void SetEvent(Character character, int level)
        {
            base.Start();

            this.level = level;

            sbFactor.Length = 0;
            sbOldValue.Length = 0;
            sbNewValue.Length = 0;

            var oldLevelFactor = character.GetLevelFactor(level-1);
            var newLevelFactor = character.GetLevelFactor(level);
            for (int i=0; i<ValueContainerEnum_NM<Factor>.enumInfo.valueArray.Length; i++)
            {
                Factor factor = ValueContainerEnum_NM<Factor>.enumInfo.indexToValue[i];
                if (factor == Factor.MaxEXP)
                    continue;

                if (oldLevelFactor.HasValue(factor) == false)
                    continue;

                float oldValue = oldLevelFactor.GetValue(factor);
                float newValue = newLevelFactor.GetValue(factor);
                if (oldValue == newValue)
                    continue;

                // A newline goes before every row except the first, so the three columns stay on
                // matching lines.
                if (sbFactor.Length>0)
                {
                    sbFactor.Append("\n");
                    sbOldValue.Append("\n");
                    sbNewValue.Append("\n");
                }

                sbFactor.Append(LocalizationManager.instance.Get(string.Format("Stats/{0}", factor.ToString())));
                FactorManager.GetFactorValue(sbOldValue, factor, oldValue, false);
                FactorManager.GetFactorValue(sbNewValue, factor, newValue, false);
            }

            this.levelUpFactors = sbFactor.ToString();
            this.levelUpOldValues = sbOldValue.ToString();
            this.levelUpNewVaules = sbNewValue.ToString();

            // Pushes the new values to data observers.
            this.UpdateData();
        }

        protected override IEnumerator ProcessPlayEvent ()
        {
            yield return base.ProcessPlayEvent();

            if (isDetail)
            {
                // Never finishes on its own; the dialog stays until it is closed.
                while(true)
                    yield return null;
            }
        }
    }
}
