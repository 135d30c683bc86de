/*
 * Provides the building blocks for scenes assembled in code. Roots are created inactive and
 * switched on together by Activate, so each component's Awake runs only after the builder has
 * finished wiring it. Ui, Fill and Label position everything through PixelUI.Place. InputField,
 * Button and Bar build on Ui and add ready-made child visuals to a TMP input field, a button or a
 * slider.
 */
using System;
using MMORPG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace MMORPG.Scenes
{
    /// <summary>
    /// Peças comuns das cenas montadas em código (o que os .unity guardariam):
    /// raízes inativas até a cena terminar de ser montada (os campos serializados
    /// são preenchidos antes do Awake), câmera, EventSystem (com o módulo de input) e controles de UI.
    /// </summary>
    internal static class SceneParts
    {
        /// Raiz de cena criada inativa; Activate liga todas no fim, como o load da cena.
        public static GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            // The root is inactive before any component is added, so Awake and OnEnable wait until
            // Activate.
            go.SetActive(false);
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        public static void Activate(params GameObject[] roots)
        {
            // Each SetActive(true) runs Awake on that root's components immediately, so roots
            // listed earlier initialize first.
            foreach (var go in roots) go.SetActive(true);
        }

        public static GameObject MainCamera()
        {
            // The camera sits at z -10 looking along +z, so content at z 0 is in front of it. An
            // orthographicSize of 5 shows 10 world units of height.
            var go = Root("Main Camera", typeof(Camera));
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            var cam = go.GetComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5f;
            return go;
        }

        public static GameObject EventSystemRoot() => Root("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));

        public static GameObject Canvas(string name)
        {
            // The canvas is created inactive like Root, so all UI built under it waits for
            // Activate.
            var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            go.SetActive(false);
            go.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            return go;
        }

        /// Objeto de UI com âncora/pivô iguais (anchor), posição e tamanho.
        public static GameObject Ui(Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size, params Type[] components)
        {
            // RectTransform goes first so the object starts out as a UI element. The caller's
            // types follow in order, so (Image, Slider) gives RectTransform, Image, Slider.
            var types = new Type[components.Length + 1];
            types[0] = typeof(RectTransform);
            components.CopyTo(types, 1);
            var go = new GameObject(name, types);
            // Passing false keeps the local values instead of adjusting them to preserve the world
            // position under the new parent.
            go.transform.SetParent(parent, false);
            PixelUI.Place(go, anchor, anchor, anchor, pos, size);
            return go;
        }

        /// Objeto de UI que ocupa o pai inteiro (painéis que se montam sozinhos).
        public static GameObject Fill(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Anchors stretched from (0,0) to (1,1) with zero position and size make the rect
            // follow the parent's full area.
            PixelUI.Place(go, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            return go;
        }

        public static TMP_Text Label(Transform parent, string name, string text, Vector2 anchor, Vector2 pos, Vector2 size, float fontSize = 16f)
        {
            var t = PixelUI.Text(parent, name, text, fontSize, TextAlignmentOptions.Center);
            PixelUI.Place(t.gameObject, anchor, anchor, anchor, pos, size);
            return t;
        }

        public static TMP_InputField InputField(Transform parent, string name, string placeholder, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = Ui(parent, name, anchor, pos, size, typeof(Image), typeof(TMP_InputField));
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            var field = go.GetComponent<TMP_InputField>();
            var ph = PixelUI.Text(go.transform, "Placeholder", placeholder, 16, TextAlignmentOptions.MidlineLeft);
            ph.color = new Color(1f, 1f, 1f, 0.4f);
            // TMP_InputField shows placeholder while empty and draws typed text through
            // textComponent, so both children are wired in.
            field.placeholder = ph;
            field.textComponent = PixelUI.Text(go.transform, "Text", "", 16, TextAlignmentOptions.MidlineLeft);
            return field;
        }

        public static Button Button(Transform parent, string name, string label, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = Ui(parent, name, anchor, pos, size, typeof(Image), typeof(Button));
            go.GetComponent<Image>().color = new Color(0.2f, 0.45f, 0.25f, 0.9f);
            PixelUI.Text(go.transform, "Label", label, 16, TextAlignmentOptions.Center);
            return go.GetComponent<Button>();
        }

        public static Slider Bar(Transform parent, string name, Color fill, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = Ui(parent, name, anchor, pos, size, typeof(Image), typeof(Slider));
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
            var fillGo = Fill(go.transform, "Fill");
            fillGo.AddComponent<Image>().color = fill;
            var slider = go.GetComponent<Slider>();
            slider.fillRect = fillGo.GetComponent<RectTransform>();
            // The Fill child stretches over the bar, and as fillRect it is resized by the Slider.
            // Value 1 starts the bar full until a controller updates it.
            slider.value = 1f;
            return slider;
        }
    }
}
