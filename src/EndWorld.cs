/*
 * Scripts the end-of-world run. Start mutes the sound if it is switched off, marks the game as in
 * replay and starts the runner. Each frame, Update reads the runner's x and fires one-shot actions
 * at fixed thresholds: two jumps, a camera hand-off, then a stop. It also fades background1 out
 * over time. The camera tween calls back AdjustCameraSize and then ShowMessage by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndWorld : MonoBehaviour
{
    public GameObject cameraSpot;
    public Runner runner;
    public SpriteRenderer background1;
    public AudioSource sound;
    GhostPlayer ghostPlayer;

    /// <summary>
    /// Seconds since this object started updating; drives the background fade.
    /// </summary>
    float _time;
    bool startFirstJump = false;
    bool endFirstJump = false;

    bool startSecondJump = false;
    bool endSecondJump = false;

    bool runnerStopped = false;

	// Use this for initialization
	void Start ()
    {

        if(!Globals.soundOn)
        {
            sound.mute = true;
        }

        Globals.gameState = GameState.IN_REPLAY;
        Globals.cameraFollowRunner = true;
        runner.SetRunnerAnimator();
        runner.StartRunning();
    }

    private void Update()
    {
        _time += Time.deltaTime;

        float x = runner.gameObject.transform.position.x;
        // A jump ends only once it has started, so on a frame that passes both thresholds the end
        // waits for the next frame.
        if(x > 80 && !endFirstJump && startFirstJump){
            endFirstJump = true;
            runner.EndJump();
        }
        if(x > 77 && !startFirstJump){
            startFirstJump = true;
            runner.StartJump();
        }

        if(x > 92 && !endSecondJump && startSecondJump){
            endSecondJump = true;
            runner.EndJump();
        }
        if(x > 91 && !startSecondJump){
            startSecondJump = true;
            runner.StartJump();
        }

        // Clearing the global flag also acts as the once-only guard, so the camera tween starts a
        // single time.
        if(x > 95 && Globals.cameraFollowRunner){
            Globals.cameraFollowRunner = false;
            CenterCameraOnObject(3.5f);
        }

        // Stops at x 104.4 (88 + 16.4); the flag keeps Stop from being called again on every later
        // frame.
        if(x >= 88 + 16.4f && !runnerStopped){
            runner.Stop();
            runnerStopped = true;
        }

        // The fade starts 2 s in and lasts 4 s. At 4 s alpha is 1 - 2/4 = 0.5, and from 6 s on it
        // is 0; before 2 s the value exceeds 1 and is clamped to 1.
        var fadeTimer= _time - 2;
        var alpha = Mathf.Clamp01(1-(fadeTimer / 4f));
        background1.color = new Color(1, 1, 1, alpha);

    }

    public void CenterCameraOnObject(float time) {
        Vector3 target = new Vector3(cameraSpot.transform.position.x, cameraSpot.transform.position.y, Camera.main.transform.position.z);
        iTween.MoveTo(Camera.main.gameObject, target, time);
        Hashtable ht = new Hashtable();
        ht.Add("from", 9.5f);
        ht.Add("to", 13f);
        ht.Add("time", time);
        // iTween finds AdjustCameraSize and ShowMessage on this object by these strings, so
        // renaming either method breaks the callback; the orthographic size goes from 9.5 to 13
        // over the same time as the move.
        ht.Add("onupdate", "AdjustCameraSize");
        ht.Add("oncomplete", "ShowMessage");
        iTween.ValueTo(this.gameObject, ht);
    }

    public void AdjustCameraSize(float size) {
        Camera.main.orthographicSize = size;
    }

    public void ShowMessage() {
        List<ModalButton> buttons = new List<ModalButton>();
        buttons.Add(new ModalButton("Yeah !", () => {
            Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
        }, true));
        ModalManager.Instance().NewModal("Volcano World\nis coming soon!", buttons, 700, 500, 50, false, true);
    }

}
