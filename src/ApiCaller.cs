/*
 * Keeps the singleton's object alive across scene loads, so it can host coroutines.
 */
using UnityEngine;

public class ApiCaller : Singleton<ApiCaller> {
    private void Start() {
        DontDestroyOnLoad(this);
    }
}
