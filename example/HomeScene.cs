// The "home" scene and "end_world".
using UnityEngine;

public static partial class Host {
    static void HomeScene() {
    }
    static void EndWorldScene() {
    }
}
