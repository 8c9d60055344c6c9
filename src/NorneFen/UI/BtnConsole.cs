/*
 * Button that shows and toggles whether a named console is included in a UIConsole. The Toggle
 * only displays state: Awake makes it non-interactable, and its isOn is refreshed at Start and on
 * every onChangeConsole event. Clicks add or remove consoleName on the console directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace NorneFen.UI
{
    [AddComponentMenu("NorneFen/UI/NorneFen.UI.BtnConsole")]
    public class BtnConsole : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        public Toggle toggle;
        public string consoleName = string.Empty;
        
        public UIConsole console;

        protected virtual void Awake()
        {
            if (toggle)
                toggle.interactable = false;
        }

        protected virtual void Start()
        {
            // Subscribed here and removed in OnDestroy, so the same console reference must be kept
            // between the two.
            if (console)
                console.onChangeConsole.Add(OnChangeConsole);

            RefreshButton();
        }

        protected virtual void OnDestroy()
        {
            if (console)
                console.onChangeConsole.Remove(OnChangeConsole);
        }

        protected virtual void OnChangeConsole(UIConsole uiConsole)
        {
            RefreshButton();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Marks this object as selected on press when an EventSystem exists.
            if (isActiveAndEnabled && EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (console.ContainsConsole(consoleName))
                console.RemoveConsole(consoleName);
            else
                console.AddConsole(consoleName);
        }

        public void RefreshButton()
        {
            if (toggle)
                toggle.isOn = console && console.ContainsConsole(consoleName);
        }
    }
}
