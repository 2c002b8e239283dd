/*
 * Records and replays the current car's physical state. While recording, FixedUpdate appends one
 * CarState per physics step and drops the oldest once the buffer grows past maxBufferSize.
 * EndRecording packs the buffer into a serializable Recording of parallel arrays, and Start
 * unpacks the stored record back into the buffer. Playback runs a coroutine that writes one saved
 * state onto the car each fixed step, with the car's player number set to -1 and races ignored,
 * and restores both afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sEasyReplay : MonoBehaviour
{
    private sEasyRally easyRally;
    private sRallyDriving car;

    public List<CarState> stateBuffer;
    /// <summary>
    /// One sample per physics step, so 3000 states cover 60 seconds at Unity's default 0.02 s fixed
    /// timestep.
    /// </summary>
    public int maxBufferSize = 3000;
    public Recording record;

    public bool recording;
    public bool playing;
    private bool mirrored;

    [System.Serializable]
    public class CarState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float steeringInput;
        public float RPM;
        public float throttle;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
    }

    /// <summary>
    /// Every array must hold at least length entries, or RecalRecording throws an out-of-range
    /// error.
    /// </summary>
    [System.Serializable]
    public class Recording
    {
        public int length;
        public Vector3[] pos;
        public Quaternion[] rot;
        public float[] str;
        public float[] RPM;
        public float[] thr;
        public Vector3[] vel;
        public Vector3[] ang;
    }

    private CarState currentState;

    IEnumerator Start()
    {
        stateBuffer = new List<CarState>();
        easyRally = FindFirstObjectByType<sEasyRally>();

        RecalRecording(record);

        yield return null;
        yield return null;
    }

    void Update()
    {
        car = easyRally.currentCar;

        if (!car || PauseSystem.paused) return;
        if (playing)
        {
            // Forces the mirror flag back to the value captured when Playback was called, every
            // frame while playing.
            MirrorMode.mirrored = mirrored;
            if (currentState != null)
            {
                // Reapplies the last replayed RPM each frame on top of the fixed-step write, so
                // per-frame engine updates don't drift from the recording.
                car.engine.engineRPM = currentState.RPM;
            }
        }
    }

    private void FixedUpdate()
    {
        if (!car || PauseSystem.paused) return;
        if (recording)
            stateBuffer.Add(CaptureCarState(car));

        // One state is added and at most one removed per step, which keeps the buffer at
        // maxBufferSize; the 3001st state evicts the first.
        if (stateBuffer.Count > maxBufferSize)
        {
            stateBuffer.RemoveAt(0);
        }
    }

    public void StartRecording()
    {
        recording = true;
        stateBuffer.Clear();
    }

    public void EndRecording()
    {
        recording = false;
        record = SaveRecording();
    }

    public void Playback()
    {
        if (!car) return;
        // Calling again while playing restarts from the first state; stopping the old coroutine
        // skips its restore code, which the new run performs at its end instead.
        if (playing) StopAllCoroutines();
        else
        {
            recording = false;
            CamDotExe camDotExe = FindFirstObjectByType<CamDotExe>();
            if (camDotExe) camDotExe.ActivateFreeCam(false);
        }

        mirrored = MirrorMode.mirrored;
        playing = true;
        sEasyRacing.IgnoreRaces = true;
        StartCoroutine(Playback(car, stateBuffer.ToArray()));
    }

    [HideInInspector]
    public int playerNumber;
    IEnumerator Playback(sRallyDriving car, CarState[] carStates)
    {
        // On a restart the car is already at -1, so the guard keeps the number saved by the first
        // run instead of overwriting it with -1.
        if (car.playerNumber >= 0) playerNumber = car.playerNumber;
        car.playerNumber = -1;
        for (int i = 0; i < carStates.Length; i++)
        {
            yield return new WaitForFixedUpdate();
            // Clearing playing from outside ends the loop at the next step, and the player number
            // and race flag are still restored below.
            if (!playing) break;
            car.car.ResetFreeze();
            ReplayCarState(i, carStates[i], car);

        }
        car.playerNumber = playerNumber;
        playing = false;
        sEasyRacing.IgnoreRaces = false;


    }

    private CarState CaptureCarState(sRallyDriving car)
    {
        return new CarState
        {
            position = car.transform.position,
            rotation = car.transform.rotation,
            linearVelocity = car.rb.linearVelocity,
            angularVelocity = car.rb.angularVelocity,
            steeringInput = car.steeringInput,
            RPM = car.engine.engineRPM,
            throttle = car.engine.throttle,
        };
    }

    private void ReplayCarState(int index, CarState state, sRallyDriving car)
    {
        currentState = state;
        car.transform.position = state.position;
        car.transform.rotation = state.rotation;

        // Sets the rigidbody pose as well as the transform, so the next physics step starts from
        // the replayed pose.
        car.rb.position = car.transform.position;
        car.rb.rotation = car.transform.rotation;

        car.rb.angularVelocity = state.angularVelocity;
        car.rb.linearVelocity = state.linearVelocity;
        car.steeringInput = state.steeringInput;
        car.engine.engineRPM = state.RPM;
        car.engine.throttle = state.throttle;
        // Derives the engine's angular velocity from the same RPM through RPM2Rads, so the two
        // values agree.
        car.engine.angularVelocity = car.engine.RPM2Rads(state.RPM);
    }

    private Recording SaveRecording()
    {
        int length = stateBuffer.Count;

        Recording rec = new Recording
        {
            length = length,
            pos = new Vector3[length],
            rot = new Quaternion[length],
            str = new float[length],
            RPM = new float[length],
            thr = new float[length],
            vel = new Vector3[length],
            ang = new Vector3[length]
        };

        for (int i = 0; i < length; i++)
        {
            rec.pos[i] = stateBuffer[i].position;
            rec.rot[i] = stateBuffer[i].rotation;
            rec.str[i] = stateBuffer[i].steeringInput;
            rec.RPM[i] = stateBuffer[i].RPM;
            rec.thr[i] = stateBuffer[i].throttle;
            rec.vel[i] = stateBuffer[i].linearVelocity;
            rec.ang[i] = stateBuffer[i].angularVelocity;
        }
        return rec;
    }

    private void RecalRecording(Recording rec)
    {
        // A record of length 0 leaves an empty buffer, and any contents the buffer held before are
        // replaced.
        int length = rec.length;
        stateBuffer = new List<CarState>();
        for (int i = 0; i < length; i++)
        {
            CarState state = new CarState();

            state.position = rec.pos[i];
            state.rotation = rec.rot[i];
            state.steeringInput = rec.str[i];
            state.RPM = rec.RPM[i];
            state.throttle = rec.thr[i];
            state.linearVelocity = rec.vel[i];
            state.angularVelocity = rec.ang[i];

            stateBuffer.Add(state);
        }
    }
}
