// The host: plays Unity's part. It builds the scenes and prefabs, runs the frames and takes typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Host {
    /// <summary>A new object, with a RectTransform when it goes on a canvas.</summary>
    public static GameObject Obj(string name, GameObject parent = null, bool active = true) {
        // Only a parent whose transform is a RectTransform makes the child a UI object, so
        // children of canvases keep UI layout while scene objects and parentless objects get a
        // plain Transform.
        bool ui = parent != null && parent.transform is RectTransform;
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale as created
        // instead of preserving its world placement under the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Unlike Obj, this always adds a RectTransform, even with no parent, and leaves the object
    /// active.
    /// </summary>
    public static GameObject Ui(string name, GameObject parent = null) {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Adds a component and fills its empty inspector fields with placeholders named after them.</summary>
    public static T Add<T>(GameObject go, int depth = 1) where T : Component {
        // An existing component of that type is reused rather than duplicated, so calling Add
        // twice on one object yields the same component.
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        // Filling also runs on a reused component, but Fill only touches fields that are still
        // null, so values already set are kept.
        Fill(c, depth);
        return c;
    }

    public static void Fill(Component c, int depth = 1) {
        // Walks from the concrete type up its base chain and stops at the first type from the
        // assembly that defines UnityEngine.Object, so the engine's own fields are never filled;
        // DeclaredOnly visits each field once, at the level that declares it.
        for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                // Only fields the inspector would serialize count: public ones or those marked
                // SerializeField. Any non-null value is kept, and value-type fields box to
                // non-null, so structs and numbers are always skipped.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                Type ft = f.FieldType;
                // A GameObject field becomes a child object named after the field, under the
                // component's own object.
                if (ft == typeof(GameObject)) f.SetValue(c, Obj(f.Name, c.gameObject));
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.IsGenericType) {
                    // Depth limits recursion: Add with the default depth 1 fills the component,
                    // then calls Fill(child, 0) for each new child component; that call still
                    // creates grandchild objects but never fills their fields.
                    Component child = Obj(f.Name, c.gameObject).AddComponent(ft);
                    if (depth > 0) Fill(child, depth - 1);
                    f.SetValue(c, child);
                } else if (typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && !typeof(Component).IsAssignableFrom(ft)) {
                    // Other engine object types, such as assets, are built through their
                    // constructor (non-public allowed) and named after the field, without any
                    // GameObject.
                    var asset = (Object)Activator.CreateInstance(ft, true);
                    asset.name = f.Name;
                    f.SetValue(c, asset);
                } else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
            }
    }

    /// <summary>A text on a canvas.</summary>
    public static Text Label(string name, GameObject parent, string text = "") {
        // Built with Ui, so the label has a RectTransform even without a parent.
        var t = Ui(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>A button whose click calls a method by name, as a scene's persistent listener does.</summary>
    public static Button Btn(string name, GameObject parent, Object target = null, string method = null, object arg = null) {
        GameObject go = Ui(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        // The child label shows the button's name, which lets Shown and the click command find the
        // button by that text.
        Ui("Text", go).AddComponent<TextMeshProUGUI>().text = name;
        // Without a target the button has no listener; method and arg are handed on unchanged.
        if (target != null) b.onClick.AddPersistentListener(target, method, arg);
        return b;
    }

    // ---- running and commands

    /// <summary>As a new player process: the engine is empty and the first scene loads.</summary>
    public static void Start(string scene) {
        // Scenes must be registered before the load so the name resolves.
        RegisterScenes();
        SceneManager.Load(scene, LoadSceneMode.Single);
        // One second of running, the same amount the wait command uses when given no number.
        Engine.Run(1f);
    }

    // Active objects in screen order: each root, then its children in sibling order.
    static IEnumerable<GameObject> Active() =>
        Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => Tree(t.gameObject));
    /// <summary>
    /// Depth-first in sibling order; an inactive object cuts off its whole subtree.
    /// </summary>
    static IEnumerable<GameObject> Tree(GameObject g) =>
        g.activeInHierarchy ? new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(c => Tree(c.gameObject))) : Enumerable.Empty<GameObject>();

    /// <summary>
    /// TMP texts on the object or its children come before legacy Text ones; the first non-empty
    /// one wins, and null means the object shows no text.
    /// </summary>
    static string Shown(GameObject g) =>
        g.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Concat(g.GetComponentsInChildren<Text>().Select(t => t.text))
            .FirstOrDefault(s => !string.IsNullOrEmpty(s));

    /// <summary>The clickable object named so, or showing that text; the last made wins (modals come last).</summary>
    public static GameObject Clickable(string what) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy)
            .Where(g => g.GetComponent<Selectable>() != null || g.GetComponent<IPointerClickHandler>() != null)
            .LastOrDefault(g => g.name == what || Engine.PathOf(g).EndsWith("/" + what) || Shown(g) == what);

    /// <summary>
    /// The first word picks the command and the rest is passed trimmed; an unknown word returns the
    /// help text. Each action that changes state ends with at least one Engine.Frame so its effects
    /// are visible to the next command.
    /// </summary>
    public static string Execute(string line) {
        // Splits at the first space only, so "type Name hello world" gives the command "type" and
        // the rest "Name hello world".
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        // Reads two invariant-culture numbers starting at index at, as x and y.
        Vector2 Point(string[] p, int at) => new Vector2(Num(p[at]), Num(p[at + 1]));
        switch (words[0]) {
            case "click":
                GameObject target = Clickable(rest);
                if (target == null) return "no clickable object: " + rest;
                EventSystem.Click(target);
                Engine.Frame();
                return "clicked " + target.name;
            case "type":
                string[] parts = rest.Split(' ', 2);
                // Active yields screen order, so LastOrDefault takes the last match, for instance
                // a modal's field over the screen beneath; the name "-" picks the last active
                // input field whatever its name.
                InputField field = Active().Select(g => g.GetComponent<InputField>()).LastOrDefault(f => f != null && (f.name == parts[0] || parts[0] == "-"));
                // Used only when no input field matched, to reach a dropdown or slider by name.
                GameObject named = Active().LastOrDefault(g => g.name == parts[0]);
                if (field == null && named?.GetComponent<Dropdown>() is Dropdown dd) {
                    // The option is matched by its exact text; FindIndex gives -1 when none
                    // matches.
                    dd.value = dd.options.FindIndex(o => o.text == (parts.Length > 1 ? parts[1] : ""));
                    Engine.Frame();
                    return "picked " + dd.captionText?.text;
                }
                if (field == null && named?.GetComponent<Slider>() is Slider slider) {
                    // A slider needs the number after the name; Num throws when it is missing or
                    // not a number.
                    slider.value = Num(parts[1]);
                    Engine.Frame();
                    return "slid";
                }
                if (field == null) return "no input field: " + parts[0];
                field.text = parts.Length > 1 ? parts[1] : "";
                // Invoking onEndEdit lets listeners react as when a player finishes editing, since
                // only the text was set directly.
                field.onEndEdit.Invoke(field.text);
                Engine.Frame();
                return "typed";
            case "tap":
                // "tap X Y" touches the screen off the UI; "tap NAME" touches that (non-button) UI object.
                string[] tp = rest.Split(' ');
                // With a single word the object is looked up by name, then the coordinates become
                // 0 0; with "tap X Y" no object is looked up, so pointerOver becomes null, which
                // stands for off the UI.
                GameObject over = tp.Length == 1 ? Active().LastOrDefault(g => g.name == rest) : null;
                if (tp.Length == 1) tp = new[] { "0", "0" };
                Input.PointerDown(Point(tp, 0));
                // Set after PointerDown and before the frame, so scripts running in that frame see
                // which object is under the pointer.
                EventSystem.pointerOver = over;
                Engine.Frame();
                Input.PointerUp(Point(tp, 0));
                Engine.Frame();
                return "tapped";
            case "drag":
                string[] dp = rest.Split(' ');
                Vector2 from = Point(dp, 0), to = Point(dp, 2);
                Input.PointerDown(from);
                Engine.Frame();
                // Ten moves at tenths of the way: from (0,0) to (100,0) gives x 10, 20 and so on
                // up to 100, so the last move lands exactly on the end point; the drag takes
                // twelve frames in all.
                for (int i = 1; i <= 10; i++) {
                    Input.PointerMove(Vector2.Lerp(from, to, i / 10f));
                    Engine.Frame();
                }
                Input.PointerUp(to);
                Engine.Frame();
                return "dragged";
            case "wait":
                Engine.Run(rest == "" ? 1f : Num(rest));
                return "waited";
            case "show":
                return Show();
            case "color":
                // A highlight the screen text does not show: the named text or image's colour, as 0-255 "r g b".
                Graphic graphic = Active().LastOrDefault(g => g.name == rest)?.GetComponent<Graphic>();
                if (graphic == null) return "no text or image: " + rest;
                Color c = graphic.color;
                // Channels are scaled from 0-1 and rounded, so pure red reads "255 0 0" and white
                // "255 255 255".
                return $"{Mathf.RoundToInt(c.r * 255)} {Mathf.RoundToInt(c.g * 255)} {Mathf.RoundToInt(c.b * 255)}";
            case "fill":
                // How full a bar shows: the named object's x scale (the power bar's energy).
                GameObject bar = Active().LastOrDefault(g => g.name == rest);
                // Three decimals with invariant culture, so a scale of 0.5 prints "0.500" in any
                // locale.
                return bar == null ? "no object: " + rest : bar.transform.localScale.x.ToString("0.000", CultureInfo.InvariantCulture);
            default:
                return "commands: click NAME|TEXT, type FIELD|DROPDOWN|SLIDER TEXT, tap X Y, drag X1 Y1 X2 Y2, wait SECONDS, show, color NAME, fill NAME, quit";
        }
    }
    /// <summary>
    /// Invariant culture makes "0.5" parse the same in every locale; text that is not a number
    /// throws.
    /// </summary>
    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>What the screen shows: the scene, open modals, active texts and buttons.</summary>
    public static string Show() {
        // Lines come in a fixed order: scene, modals, opened URLs, last share, looping music, then
        // texts and buttons in screen order.
        var sb = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
        foreach (ModalWindow modal in Object.FindObjectsOfType<ModalWindow>())
            sb.Append("modal: " + modal.content.text + "\n");
        foreach (string url in Application.openedUrls) sb.Append("opened: " + url + "\n");
        if (NativeShare.LastShared != null) sb.Append("shared: " + NativeShare.LastShared + "\n");
        foreach (AudioSource music in Object.FindObjectsOfType<AudioSource>().Where(a => a.loop && a.isPlaying)) sb.Append("music: " + music.name + "\n");
        var seen = new HashSet<string>();
        // GetComponents reads only the object itself because Active already visits every
        // descendant. Texts on or under a button are left out here, since the button line shows
        // them, and newlines become spaces so each entry stays on one line.
        foreach (GameObject g in Active()) {
            foreach (string text in g.GetComponents<TMP_Text>().Select(t => t.text).Concat(g.GetComponents<Text>().Select(t => t.text)))
                if (!string.IsNullOrEmpty(text) && g.GetComponentInParent<Button>() == null) sb.Append("text: " + text.Replace("\n", " ") + "\n");
            Button b = g.GetComponent<Button>();
            // Non-interactable buttons are omitted; the label falls back to the object name when
            // the button shows no text.
            if (b != null && b.interactable) sb.Append("button: " + (Shown(g) ?? g.name) + "\n");
        }
        // Drops the trailing newline after the last entry.
        return sb.ToString().TrimEnd();
    }
}
