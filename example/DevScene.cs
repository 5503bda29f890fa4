// The "dev" scene.
using UnityEngine;

public static partial class Host {
    static void DevScene() {
    }
}
