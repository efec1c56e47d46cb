// Stand-in for Unity's engine (UnityEngine.UI and the canvas group): UI elements hold the values set
// on them; a button keeps its listeners and calls them when clicked.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine {
    public class CanvasGroup : Behaviour {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke() {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
        public Material material = new Material();
    }

    public class Text : Graphic {
        public string text = string.Empty;
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : Behaviour {
        public bool interactable = true;
    }

    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable {
        public string text = string.Empty;
    }
}
