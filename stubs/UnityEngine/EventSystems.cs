// Stand-in for Unity's event system types: pointer event data, handler interfaces and EventTrigger.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems;

public class BaseEventData
{
    public bool used { get; private set; }

    public void Use() => used = true;
}

public class PointerEventData : BaseEventData
{
    public Vector2 position { get; set; }
    public Camera enterEventCamera { get; set; }
    public Camera pressEventCamera { get; set; }
}

public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
public interface IDragHandler { void OnDrag(PointerEventData eventData); }

public enum EventTriggerType
{
    PointerClick = 4
}

public class EventTrigger : MonoBehaviour
{
    public class TriggerEvent : UnityEvent<BaseEventData> { }

    public class Entry
    {
        public EventTriggerType eventID = EventTriggerType.PointerClick;
        public TriggerEvent callback = new();
    }

    public List<Entry> triggers = new();

    /// <summary>
    /// Only PointerClick entries ever run here; Unity's EventTrigger also fires entries for enter,
    /// exit, down, up, drag and its other events.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        foreach (var e in triggers.Where(e => e.eventID == EventTriggerType.PointerClick).ToList())
        {
            e.callback.Invoke(eventData);
        }
    }
}
