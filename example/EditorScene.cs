// The "editor" scene.
using UnityEngine;

public static partial class Host {
    static void EditorScene() {
    }
}
