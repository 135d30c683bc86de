/*
 * Builds the game scene in code. Every root object is created inactive, and each UI component
 * receives its child controls by field name through SceneData.Set. A single Activate call at the
 * end turns everything on. Unity runs Awake only when an object becomes active, so each component
 * first runs with its references already set. The HUD canvas children are added in a fixed order,
 * and that order decides which panels draw over which.
 */
using MMORPG.Game;
using MMORPG.UI;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using static MMORPG.Scenes.SceneParts;

namespace MMORPG.Scenes
{
    /// <summary>
    /// Cena "Game" (o que Game.unity guarda): câmera seguida pela Cinemachine,
    /// EventSystem, GameManager, InputHandler, a SafeZone da cidade e o canvas "HUD"
    /// com HUD, chat, inventário, derrubado, ping, minimapa, tooltip, atalhos e loja.
    /// Cofre, atributos e party o GameManager cria sozinho.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// These anchor presets go to Ui and Label, which use the same vector for min anchor, max
        /// anchor and pivot. TopRight therefore positions an element by its own top-right corner.
        /// </summary>
        static readonly Vector2 TopLeft = new Vector2(0, 1), TopRight = new Vector2(1, 1);
        static readonly Vector2 BottomLeft = Vector2.zero, Center = new Vector2(0.5f, 0.5f);

        public static void Build()
        {
            var cam = MainCamera();
            var vcam = Root("CinemachineCamera", typeof(CinemachineCamera));
            var events = EventSystemRoot();
            var gm = Root("GameManager");
            // The virtual camera is handed to the GameManager while both are still inactive, so it
            // is already in place when the GameManager first runs.
            SceneData.Set(gm.AddComponent<GameManager>(), "cinemachineCamera", vcam.GetComponent<CinemachineCamera>());
            var input = Root("InputHandler", typeof(InputHandler));

            // Cidade: área segura 15x15 em volta do spawn (0,0).
            var safe = Root("SafeZone");
            safe.transform.position = new Vector3(-7.5f, -7.5f, 0f);
            safe.AddComponent<SafeZone>().size = new Vector2(15f, 15f);

            var hud = Canvas("HUD");
            var h = hud.transform;
            // In an overlay canvas, later siblings draw over earlier ones. The shop and tooltip
            // are therefore added last so they appear above the bars, chat and inventory.
            Fill(h, "QuickSlotsUI").AddComponent<QuickSlotsUI>();
            BuildBars(h);
            BuildChat(h);
            BuildInventory(h);
            BuildDowned(h);

            // With a top-right pivot at x -200 and width 80, it spans -280 to -200. That puts it
            // left of the minimap, which spans -188 to -8.
            var ping = Label(h, "PingIndicator", "", TopRight, new Vector2(-200, -8), new Vector2(80, 24), 14f);
            SceneData.Set(ping.gameObject.AddComponent<PingIndicator>(), "pingText", ping);

            var map = Ui(h, "Minimap", TopRight, new Vector2(-8, -36), new Vector2(180, 180), typeof(Image));
            map.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            // The Markers rect has the map's size and centre, so marker offsets are measured from
            // the map's middle, where Self sits. Self is added after Markers, so it draws on top
            // of them.
            var markers = Ui(map.transform, "Markers", Center, Vector2.zero, new Vector2(180, 180));
            var selfMarker = Ui(map.transform, "Self", Center, Vector2.zero, new Vector2(8, 8), typeof(Image));
            selfMarker.GetComponent<Image>().color = new Color(0.5f, 1f, 1f);
            var minimap = map.AddComponent<Minimap>();
            SceneData.Set(minimap, "markerRoot", markers.GetComponent<RectTransform>());
            SceneData.Set(minimap, "selfMarker", selfMarker.GetComponent<RectTransform>());

            Fill(h, "ShopUI").AddComponent<ShopUI>();
            Fill(h, "TooltipUI").AddComponent<TooltipUI>(); // por cima das janelas

            // Every root goes live in this one call, after all wiring is done.
            Activate(cam, vcam, events, gm, input, safe, hud);
        }

        static void BuildBars(Transform hud)
        {
            var go = Ui(hud, "HUDController", TopLeft, new Vector2(10, -10), new Vector2(300, 112));
            var hudCtl = go.AddComponent<HUDController>();
            string[] names = { "HP", "MP", "ST", "XP" };
            string[] fields = { "hp", "mp", "st", "xp" };
            Color[] colors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.3f, 0.5f, 1f), new Color(0.4f, 0.9f, 0.4f), new Color(1f, 0.85f, 0.2f) };
            for (int i = 0; i < names.Length; i++)
            {
                // Bars are 24 px tall and spaced 28 px apart. Bar i sits at y = -28*i, so XP at i
                // = 3 starts at -84 and ends at -108, inside the 112 px controller.
                var bar = Bar(go.transform, names[i] + "Bar", colors[i], TopLeft, new Vector2(0, -i * 28), new Vector2(300, 24));
                var text = PixelUI.Text(bar.transform, names[i] + "Text", "", 14, TextAlignmentOptions.Center);
                // Field names are built from the lower-case prefix, so "hp" gives hpBar and
                // hpText. The names, fields and colors arrays must keep the same length and order.
                SceneData.Set(hudCtl, fields[i] + "Bar", bar);
                SceneData.Set(hudCtl, fields[i] + "Text", text);
            }
        }

        static void BuildChat(Transform hud)
        {
            var go = Ui(hud, "ChatUI", BottomLeft, new Vector2(10, 90), new Vector2(420, 220), typeof(Image));
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);
            var log = Ui(go.transform, "Log", TopLeft, Vector2.zero, new Vector2(420, 180), typeof(ScrollRect));
            var logText = PixelUI.Text(log.transform, "LogText", "", 14, TextAlignmentOptions.BottomLeft);
            var scroll = log.GetComponent<ScrollRect>();
            // The log text is the ScrollRect content, so scrolling moves the text itself. The 180
            // px log at the top and the 36 px input at the bottom leave a 4 px gap in the 220 px
            // panel.
            scroll.content = logText.rectTransform;
            var field = InputField(go.transform, "Input", "Enter para conversar", BottomLeft, Vector2.zero, new Vector2(420, 36));

            var chat = go.AddComponent<ChatUI>();
            SceneData.Set(chat, "input", field);
            SceneData.Set(chat, "logText", logText);
            SceneData.Set(chat, "scroll", scroll);
        }

        static void BuildInventory(Transform hud)
        {
            var go = Fill(hud, "InventoryUI");
            var root = Ui(go.transform, "InventoryWindow", Center, Vector2.zero, new Vector2(700, 470), typeof(Image));
            Label(root.transform, "Title", "INVENTÁRIO", TopLeft, new Vector2(0, -10), new Vector2(700, 26), 18f);
            var grid = Ui(root.transform, "Grid", TopLeft, new Vector2(12, -40), new Vector2(560, 376));
            var equip = Ui(root.transform, "EquipGrid", TopRight, new Vector2(-12, -40), new Vector2(100, 284));
            var gold = Label(root.transform, "GoldText", "Ouro: 0", BottomLeft, new Vector2(20, 12), new Vector2(300, 24));
            gold.alignment = TextAlignmentOptions.MidlineLeft;

            var inv = go.AddComponent<InventoryUI>();
            SceneData.Set(inv, "root", root);
            SceneData.Set(inv, "grid", grid.transform);
            SceneData.Set(inv, "goldText", gold);
            SceneData.Set(inv, "equipGrid", equip.transform);
        }

        static void BuildDowned(Transform hud)
        {
            var go = Fill(hud, "DownedUI");
            var root = Ui(go.transform, "DownedPanel", Center, new Vector2(0, 120), new Vector2(360, 170), typeof(Image));
            root.GetComponent<Image>().color = new Color(0.25f, 0f, 0f, 0.8f);
            // Anchoring at top centre places each child by its top edge, going down: title at -10,
            // timer at -44, bar at -74 and button at -106. The button ends at -146, inside the 170
            // px panel.
            var top = new Vector2(0.5f, 1f);
            var title = Label(root.transform, "Title", "DERRUBADO", top, new Vector2(0, -10), new Vector2(340, 30), 20f);
            var timer = Label(root.transform, "Timer", "", top, new Vector2(0, -44), new Vector2(340, 24));
            var dhp = Bar(root.transform, "DhpBar", new Color(0.8f, 0.1f, 0.1f), top, new Vector2(0, -74), new Vector2(300, 18));
            var stand = Button(root.transform, "StandButton", "Levantar", top, new Vector2(0, -106), new Vector2(180, 40));

            var downed = go.AddComponent<DownedUI>();
            SceneData.Set(downed, "root", root);
            SceneData.Set(downed, "titleText", title);
            SceneData.Set(downed, "timerText", timer);
            SceneData.Set(downed, "dhpBar", dhp);
            SceneData.Set(downed, "standButton", stand);
        }
    }
}
