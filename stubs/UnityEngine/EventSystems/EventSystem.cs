// Stand-in for Unity's event system (UnityEngine.EventSystems): the selected object and the pointer
// handlers, which the host calls directly for its `press` and `scroll` commands.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() => current = this;

        public override string ToString() => "EventSystem(selected " + (currentSelectedGameObject == null ? "none" : currentSelectedGameObject.name) + ")";
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button;
        public Vector2 position;
        public Vector2 scrollDelta;

        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IScrollHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
