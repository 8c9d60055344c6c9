/*
 * A DragCamera that serves as a grid item's input receiver; after the base click handling it
 * forwards clicks that were not part of a drag to its linked GridItem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using NorneFen.UI;

namespace NorneFen.Grid
{
    [ExecuteInEditMode]
    public class GridItemTrigger : DragCamera
    {
        public GridItem gridItem;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            if (!eventData.dragging)
            {
                if (gridItem)
                    gridItem.OnClick(eventData);
            }
        }
    }
}
