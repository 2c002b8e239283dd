/*
 * Runs a checkpoint race that starts when a stationary car lines up at the first checkpoint.
 * Outside a race, Update draws the starting line, where InitiateRace starts a countdown by setting
 * raceTimer negative. During a race, DoRace takes the fee through StartRace at the first
 * checkpoint, records split times and calls EndRace after the last checkpoint. The static
 * IgnoreRaces is set while any race runs, so no other race draws its start or can begin. Finished
 * times stay sorted in scores; races that cannot be deleted save them under keys built from the
 * object's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sEasyRacing : MonoBehaviour
{
    public static bool IgnoreRaces;
    private sCarController car;
    private sHUD hud;
    private sEasyReplay replay;
    private sEasyRally easyRally;
    public GameObject conePrefab;
    public float checkpointRadius = 5;
    public float checkpointVisibleRange = 50;
    public float preRaceDelay = 10f;
    public Transform[] checkpoints;
    [Space]
    public Vector2 timerScreenPosition = new Vector2(68, 212);
    public float startingRange;
    [Space]
    public bool raceStarted = false;
    public bool raceActuallyStarted = false;
    public float raceTimer = 0;
    private int currentCheckpointIndex = 0;
    /// <summary>
    /// Best and latest raceTimer at each checkpoint index; they feed the split shown at
    /// intermediate checkpoints.
    /// </summary>
    private float[] bestTimes;
    private float[] subRaceTimes;
    public List<float> scores;
    private int recentScoreIndex = -1;
    private int resultsState = 0;
    [HideInInspector]public bool justFinished;
    private DeliveryResults resultsVisual;
    public float timeToBeat;
    public float minimumTime;
    public float raceCost = 100;
    private float driftTime;
    private float carOnRoad;
    public bool reverse;
    public bool free;
    public bool canBeDeleted;
    public bool snapToGround;
    /// <summary>
    /// Fields assigned right after AddComponent are already set when this runs, which is how
    /// sRallyMaker makes its races free and deletable.
    /// </summary>
    private IEnumerator Start()
    {
        car = FindFirstObjectByType<sCarController>();
        hud = FindFirstObjectByType<sHUD>();
        easyRally = FindFirstObjectByType<sEasyRally>();
        replay = FindFirstObjectByType<sEasyReplay>();
        // The start zone's size is the distance from this object to the first checkpoint.
        startingRange = Vector3.Distance(transform.position, checkpoints[0].position);
        if (snapToGround) for (int i = 0; i < checkpoints.Length; i++) SetupCheckpoint(checkpoints[i]);
        if (conePrefab) SetupCones();
        ResetCheckPoints();
        subRaceTimes = new float[checkpoints.Length];
        bestTimes = new float[checkpoints.Length];
        resultsVisual = FindFirstObjectByType<DeliveryResults>();
        // The two seed times serve as the first leaderboard rows; free races start with an empty
        // board and no fee.
        scores = new List<float> { minimumTime, timeToBeat };
        if (free) scores.Clear();
        if (free) raceCost = 0;
        MakeInteractionPoint();
        // Saved scores are read one frame later. With no saved count the seed board is written;
        // otherwise the count key says how many times to load.
        yield return null;
        if (!canBeDeleted)
        {
            int n = sSaveSystem.GetInt(gameObject.name + "_times",0);
            if (n == 0) SaveScores();
            else LoadScores(n);
        }
    }

    private void Update()
    {
        if (!raceStarted)
        {
            if (!IgnoreRaces)
            {
                DrawStartingLine();
                if (Dist(transform) < startingRange)
                {
                    sHUD.DebugDraw(DrawRaceResults, 384, 40);
                }
            }
        }
        else
        {
            DoRace();
        }
        sHUD.DebugDraw(DrawTimer, timerScreenPosition.x, timerScreenPosition.y + 2);
        // Each frame the weather intensity eases toward zero, whether or not a race is running.
        sWeatherSystem.instance.intensity = Mathf.Lerp(sWeatherSystem.instance.intensity, 0, Time.deltaTime);

        // The checkered-flag cheat cancels a running race, refunding any fee, and puts the car one
        // unit above this object.
        if (raceStarted && sCheatManager.HasCheat(CheatCode.INPUT_CHECKERED_FLAG, true))
        {
            CancelRace();
            car.transform.position = transform.position + Vector3.up;
            car.rb.position = car.transform.position;
        }
        justFinished = false;
    }
    void SaveScores()
    {
        sSaveSystem.SetInt(gameObject.name + "_times", scores.Count);
        for (int i = 0; i < scores.Count; i++)
        {
            sSaveSystem.SetFloat(gameObject.name + "_times_" + i.ToString(), scores[i]);
        }
    }
    void LoadScores(int nscores)
    {
        scores.Clear();
        for (int i = 0; i < nscores; i++)
        {
            float time = sSaveSystem.GetFloat(gameObject.name + "_times_" + i.ToString());
            // Only positive stored times are kept, so the list can end up shorter than the saved
            // count.
            if (time > 0) scores.Add(time);
        }
    }

    InteractionPoint action;
    void MakeInteractionPoint()
    {
        // Only deletable races get a wrench point, placed at the first checkpoint.
        if (!canBeDeleted) return;
        action = new GameObject("destroy").AddComponent<InteractionPoint>();
        action.transform.position = checkpoints[0].position;
        action.listener = gameObject;
        action.callback = "DeleteRace";
        action.validItemInteractions = new List<int> { sItemManager.WRENCH };
    }
    void DeleteRace(int itemIndex)
    {
        if (raceStarted) CancelRace();
        enabled = false;
        Destroy(gameObject);
        Destroy(action.gameObject);
    }
    void SetupRace()
    {
        startingRange = Vector3.Distance(transform.position, checkpoints[0].position);
        for (int i = 0; i < checkpoints.Length; i++) SetupCheckpoint(checkpoints[i]);
        subRaceTimes = new float[checkpoints.Length];
        bestTimes = new float[checkpoints.Length];
        resultsVisual = FindFirstObjectByType<DeliveryResults>();
        scores = new List<float> { minimumTime, timeToBeat };
    }
    void DrawRaceResults(MiniRenderer R, float X, float Y)
    {
        int startIndex = 0;
        int rows = 10;
        if (recentScoreIndex >= 0)
        {
            float period = 3;
            // By precedence this is (Time.time % 3) * 2 > 3, so during the second half of each
            // 3-second cycle the page holding the latest score is shown. Example: index 23 gives
            // startIndex 20.
            if (Time.time % period * 2 > period)
            {
                startIndex = recentScoreIndex / 10 * 10;
            }
        }
        string results = GetResults(startIndex, rows);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
        R.fput(results, X, Y, 0, 13, 0);
    }
    string GetResults(int startIndex, int rows)
    {
        string all = "";
        for (int i = startIndex; i < Mathf.Min(startIndex + rows, scores.Count); i++)
        {
            string line = GetMinutes(scores[i]);
            // The latest score blinks: it is hidden in the second quarter second of each half
            // second.
            if (Time.time % 0.5 > 0.25 && i == recentScoreIndex)
            {
                line = "";
            }
            all += line + "\n";
        }
        return all;
    }
    /// <summary>
    /// Inserts before the first larger time, keeping the list ascending; an equal time goes after
    /// the existing one. Example: [30, 45] with 40 returns 1 and gives [30, 40, 45].
    /// </summary>
    int AddScore(float score, List<float> scores)
    {
        int index = 0;
        for (; index < scores.Count; index++)
        {
            if (score < scores[index]) break;
        }
        scores.Insert(index, score);
        return index;
    }
    void DrawTimer(MiniRenderer R, float x, float y)
    {
        if (!raceStarted) return;

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.spr(115, 49, x, y, 6, 8);
        R.fput(TimerText(),x+8,y,0,13,0);
    }
    string TimerText()
    {
        if (!raceStarted) return "";

        // Below zero a countdown shows: raceTimer -2.3 gives 1 + floor(2.3) = 3. From 0 to 1 the
        // translated start word shows. Both flash, blank in the second quarter of each half
        // second, and from 1 on the elapsed time shows.
        bool flash = false;
        string result = GetMinutes(raceTimer);
        if (raceTimer < 1) { result = LocalizationDictionary.Translate( "start"); flash = true; }
        if (raceTimer < 0) { result = (1 + Mathf.Floor(-raceTimer)).ToString(); }
        if (flash && Mathf.Abs(raceTimer) % 0.5f > 0.25f)
        {
            return "";
        }
        return result;
    }
    /// <summary>
    /// Formats minutes:seconds:hundredths, padding seconds and hundredths to two digits. Example:
    /// 75.5 gives 1:15:50.
    /// </summary>
    public string GetMinutes(float seconds)
    {
        string sign = seconds > 0 ? "" : "-";
        seconds = Mathf.Abs(seconds);
        string mins = ((int)seconds / 60).ToString() + ":";
        string secs = ((int)seconds % 60).ToString();
        float dec = Mathf.Floor((seconds - (int)seconds) * 100);
        string decs = dec.ToString();
        if (secs.Length < 2) secs = "0" + secs;
        if (decs.Length < 2) decs = "0" + decs;
        return sign + mins + secs + ":" + decs;
    }
    /// <summary>
    /// A race starts only when the car's forward is within about 60 degrees of the first
    /// checkpoint's forward (dot 0.5 for unit vectors) and the car is nearly still. raceTimer
    /// starts at -preRaceDelay and counts up toward zero.
    /// </summary>
    void InitiateRace()
    {
        if (Vector3.Dot(car.transform.forward, checkpoints[0].forward) < 0.5f) return;
        if (car.rb.linearVelocity.magnitude > 0.1f) return;
        if (raceStarted) return;
        raceStarted = true;
        raceTimer = -preRaceDelay;
        currentCheckpointIndex = 0;
        IgnoreRaces = true;
    }
    /// <summary>
    /// It is called on every checkpoint pass but acts once per race. It takes the fee at the first
    /// checkpoint, or cancels the race when money is short, and then starts replay recording.
    /// </summary>
    void StartRace()
    {
        if (raceActuallyStarted) return;
        if (!free)
        {
            if (hud.money < raceCost)
            {
                hud.DisplayText(LocalizationDictionary.Translate( "not enough"), 2);
                CancelRace();
                return;
            }
            else
            {
                hud.CashPay(raceCost, checkpoints[0].position + Vector3.up);
            }

        }
        replay.StartRecording();
        raceActuallyStarted = true;
    }
    public void CancelRace()
    {
        if (raceActuallyStarted) hud.CashEarn(raceCost, car.transform.position);//refund
        raceStarted = false;
        raceActuallyStarted = false;
        Debug.Log("Race canceled");
        replay.EndRecording();
        ResetCheckPoints();
        IgnoreRaces = false;
    }
    /// <summary>
    /// The time goes into the sorted board and is saved for persistent races before results are
    /// shown. Five seconds later the menu flag is set, unless a job board is at progress 2.
    /// </summary>
    void EndRace()
    {
        raceStarted = false;
        raceActuallyStarted = false;
        Debug.Log("Race ended");
        recentScoreIndex = AddScore(raceTimer, scores);
        if (!canBeDeleted) SaveScores();
        replay.EndRecording();
        SubmitScore();
        ResetCheckPoints();
        currentCheckpointIndex = 0;
        IgnoreRaces = false;
        jobBoard jb = FindFirstObjectByType<jobBoard>();
        if (jb && jb.progress == 2) return;
        Invoke("OpenMenu", 5);
    }
    void OpenMenu()
    {
        sEasyRally.menuOpen = true;
    }
    void SubmitScore()
    {
        float diff = timeToBeat - raceTimer;
        // Pay scales the fee by how far the time beats timeToBeat, measured against the gap
        // between timeToBeat and minimumTime, and never drops below zero. Example: fee 100,
        // timeToBeat 60, minimumTime 40 and time 50 give bonus 1.5 and pay 150; time 80 gives 0.
        float bonus = 1 + diff / Mathf.Abs(timeToBeat - minimumTime);
        float pay = Mathf.Max(0,raceCost * bonus);
        if (free) pay = 0;
        DeliveryResults.Stat time = new DeliveryResults.Stat("time", GetMinutes(raceTimer), pay);
        DeliveryResults.Stat[] stats = new DeliveryResults.Stat[1] { time };
        resultsVisual.BeginSequence(stats);
    }
    void UpdateScore()
    {
        bool drifting = CarIsDrifting();
        if (drifting) driftTime += Time.deltaTime;
        bool onRoad = CarOnRoad();
        if (onRoad) carOnRoad += Time.deltaTime;
    }
    bool CarIsDrifting()
    {
        return false;
    }
    bool CarOnRoad()
    {
        // The car counts as on road if any wheel's contact tag is not offRoad.
        for (int i = 0; i < car.wheels.Length; i++)
        {
            if (car.wheels[i].suspention.contactTag != "offRoad") return true;
        }
        return false;
    }
    void DoRace()
    {
        easyRally.currentRace = this;
        //check for checkpoints
        raceTimer += Time.deltaTime;
        UpdateScore();

        Transform currentCheckPoint = checkpoints[currentCheckpointIndex];
        DrawCheckpoint(currentCheckPoint);
        // Moving faster than 0.2 during the countdown is a false start and cancels the race.
        if (raceTimer < 0)
        {
            if (car.rb.linearVelocity.magnitude > 0.2f)
            {
                hud.DisplayText(LocalizationDictionary.Translate("try again"), 2);
                CancelRace();
                return;
            }
        }
        if (PassedCheckpoint(currentCheckPoint))
        {
            // Reaching the first checkpoint before the countdown ends also cancels.
            if (raceTimer < 0)
            {
                hud.DisplayText(LocalizationDictionary.Translate("try again"), 2);
                CancelRace();
                return;
            }
            StartRace();
            // A start refused for lack of money has cancelled the race.
            if (!raceStarted) return;
            float oldTime = bestTimes[currentCheckpointIndex];
            subRaceTimes[currentCheckpointIndex] = raceTimer;
            // A zero entry means there is no earlier time at this checkpoint.
            if (oldTime > 0) bestTimes[currentCheckpointIndex] = Mathf.Min(bestTimes[currentCheckpointIndex], raceTimer);
            else bestTimes[currentCheckpointIndex] = raceTimer;
            if (currentCheckpointIndex < checkpoints.Length - 1)
            {
                if (currentCheckpointIndex > 0)
                {
                    // diff is this run's time for the last segment. targetDiff is the old best
                    // here minus the best at the previous checkpoint, already updated by this run.
                    // Their difference is shown one second later, with a plus sign when positive.
                    float diff = raceTimer - subRaceTimes[currentCheckpointIndex - 1];
                    float targetDiff = oldTime - bestTimes[currentCheckpointIndex - 1];
                    hud.DisplayText(LocalizationDictionary.Translate("checkpoint"), 2);
                    if (oldTime > 0)
                    {
                        StartCoroutine(CheckpointTimeDiff(diff - targetDiff));
                    }

                }

                currentCheckPoint.gameObject.SetActive(false);
                currentCheckpointIndex++;
                checkpoints[currentCheckpointIndex].gameObject.SetActive(true);
            }
            else
            {
                EndRace();
            }
        }
    }
    IEnumerator CheckpointTimeDiff(float difference)
    {
        yield return new WaitForSeconds(1);
        hud.DisplayText((difference>0? "+" : "") + GetMinutes( difference), 2);
    }
    /// <summary>
    /// Beyond three times startingRange nothing is drawn, and between one and three times a marker
    /// sits above the race origin. Inside the range, two sprites close in on the first checkpoint
    /// with offset 16 times the car-front distance over startingRange: startingRange 20 and
    /// distance 10 give 8. At 4 or less, within a quarter of startingRange, one sprite shows and
    /// InitiateRace is tried every frame.
    /// </summary>
    void DrawStartingLine()
    {
        Transform start = checkpoints[0];
        float dist = Dist(transform);
        if (dist > startingRange * 3) return;
        if (dist > startingRange)
        {
            hud.DrawWorldPointSprite(transform.position + Vector3.up, 112, 48, 12, 10);
            return;
        }
        float heightMultiplier = Mathf.Max(0, Dist(start) / startingRange);
        Vector2 countDownPosition = Vector2.right * heightMultiplier * 16;
        if (countDownPosition.x < 16)
        {
            if (countDownPosition.x > 4)
            {
                hud.DrawWorldPointSprite(start.position + Vector3.up, 112, 48, 12, 10,-countDownPosition);
                hud.DrawWorldPointSprite(start.position + Vector3.up, 0, 32, 16, 12, countDownPosition);
            }
            else
            {
                hud.DrawWorldPointSprite(start.position + Vector3.up, 80, 32, 12, 12);
                InitiateRace();
            }
        }
        DrawCheckpoint(start);
    }
    /// <summary>
    /// Passed means the point one unit ahead of the car is within checkpointRadius and on the side
    /// the checkpoint's forward points to, or the opposite side in reverse races.
    /// </summary>
    bool PassedCheckpoint(Transform checkpoint)
    {

        Vector3 carFront = car.transform.position + car.transform.forward;
        Vector3 checkpointDirection = carFront - checkpoint.position;
        Vector3 direction = checkpoint.forward;
        if (reverse) direction = -direction;
        float dot = Vector3.Dot(checkpointDirection, direction);
        return checkpointDirection.magnitude < checkpointRadius && dot > 0;
    }
    void DrawCheckpoint(Transform checkpoint)
    {
        if (Dist(checkpoint) > checkpointVisibleRange)
        {
            return;
        }
        Vector3 checkPointOffset = checkpoint.right * checkpointRadius;
        if (!conePrefab)
        {
            hud.DrawWorldPointSprite(checkpoint.position + checkPointOffset, 135, 48, 4, 16,new Vector3(0, -8));
            hud.DrawWorldPointSprite(checkpoint.position - checkPointOffset, 135, 48, 4, 16, new Vector3(0, -8));
        }
        // The entry fee blinks above the start checkpoint before a race, shown every other second.
        if (raceCost > 0 && checkpoint == checkpoints[0] && !raceStarted && Time.time % 2 > 1)
        {
            string money = ToMoney(raceCost);
            hud.DrawWorldPointLabel(checkpoint.position + Vector3.up, money, new Vector3(0, -8));
        }
        string name = TimerText();
        // The finish label depends on the race's current index, not on which checkpoint is being
        // drawn.
        if (currentCheckpointIndex == checkpoints.Length - 1)
        {
            name = LocalizationDictionary.Translate("finish");
        }
        if (name == "") return;
        hud.DrawWorldPointLabel(checkpoint.position + Vector3.up, name);
    }
    /// <summary>
    /// The sign of the cents is dropped. Example: 12.5 gives $12.50.
    /// </summary>
    string ToMoney(float n)
    {
        float dollars = (int)n;
        string cents = (Mathf.Abs((int)(n * 100) % 100)).ToString() ;
        if (cents.Length < 2) cents = "0" + cents;
        return "$" + dollars.ToString() + "." + cents;
    }
    void ResetCheckPoints()
    {
        checkpoints[0].gameObject.SetActive(true);
        for (int i = 1; i < checkpoints.Length; i++)
        {
            checkpoints[i].gameObject.SetActive(false);
        }
    }
    float Dist(Transform target)
    {
        Vector3 carFront = car.transform.position + car.transform.forward;
        return Vector3.Distance(carFront, target.position);
    }
    void SetupCones()
    {
        for (int i = 0; i < checkpoints.Length; i++)
        {
            Transform checkpoint = checkpoints[i];
            GameObject coneLeft = Instantiate(conePrefab, checkpoint.position, checkpoint.rotation);
            GameObject coneRight = Instantiate(conePrefab, checkpoint.position, checkpoint.rotation);
            coneLeft.transform.parent = transform;
            coneRight.transform.parent = transform;
            coneLeft.transform.position -= checkpoint.right * checkpointRadius;
            coneRight.transform.position += checkpoint.right * checkpointRadius;

        }
    }
    /// <summary>
    /// Children are parked on a separate object so they keep their world pose while the checkpoint
    /// is moved onto the terrain and tilted. Sampling the terrain one unit along right and forward
    /// gives axes that follow the slope, and the cross product of forward and right becomes the new
    /// up.
    /// </summary>
    void SetupCheckpoint(Transform chkp)
    {
        Transform stored = StoreChildren(chkp);
        chkp.position = sTerrainHeightSampler.PointOnTerrain(chkp.position);
        Vector3 newRight = sTerrainHeightSampler.PointOnTerrain(chkp.position + chkp.right) - chkp.position;
        Vector3 newForward = sTerrainHeightSampler.PointOnTerrain(chkp.position + chkp.forward) - chkp.position;
        chkp.LookAt(chkp.position + newForward.normalized, Vector3.Cross(newForward.normalized, newRight.normalized));
        stored.parent = chkp;
    }
    Transform StoreChildren(Transform t)
    {
        GameObject storageBox = new GameObject(t.name + " child storage");
        storageBox.transform.SetLocalPositionAndRotation ( t.position, t.rotation);
        // GetChild(0) is taken on each pass because reparenting removes that child from t.
        while (t.childCount > 0)
        {
            t.GetChild(0).parent = storageBox.transform;
        }
        return storageBox.transform;
    }
}
