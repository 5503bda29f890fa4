// The "game" scene and "playtest".
using UnityEngine;

public static partial class Host {
    static void GameScene() {
    }
    static void PlaytestScene() {
    }
}
