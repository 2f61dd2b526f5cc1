// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events), not Unity itself.
// Host.screen() prints the active elements; Host.click(name) clicks a Button.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;

        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class Button : Selectable
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
