/*
 * Runs a split-screen race. StartRace builds a Player record for each car object, points its path
 * finder at the first checkpoint and puts it on its start spot, then starts one package-watch
 * coroutine per player and an intro cutscene on the first player. Each LateUpdate advances
 * checkpoints and laps and ranks players by remaining distance, and until the countdown ends it
 * holds cars still. FrameUpdate, called through IMiniRenderable, draws floating particles and each
 * viewport's HUD, then presents the MiniRenderer. Init must set R and the particle list before
 * FrameUpdate or the countdown runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class RaceManager : MonoBehaviour, IMiniRenderable
{
    /// <summary>
    /// Indexed by player index in StartRace, so it needs an entry for every player object.
    /// </summary>
    public Color[] playerColors;
    /// <summary>
    /// Indexed by placement; added to the base maxSpeed for unfinished racers when there is more
    /// than one player and hasCatchUp is set.
    /// </summary>
    public float[] catchUp;
    /// <summary>
    /// Scales the launch impulse each car gets when the countdown ends.
    /// </summary>
    public float boostForce = 100;
    public bool hasCatchUp = true;
    public int totalLaps;
    public GameObject poofPrefab;
    public List<Player> players;
    public Race race;
    /// <summary>
    /// Used for a single marker placed at the last checkpoint.
    /// </summary>
    public GameObject checkpointPrafab;
    public List<GameObject> checkpointVisuals;

    private MiniRenderer R;
    /// <summary>
    /// Stays false until the countdown ends; it gates HUD drawing and the start-line hold in
    /// LateUpdate.
    /// </summary>
    private bool raceStarted;
    /// <summary>
    /// Set once every player has finished and two seconds have passed since the slowest finish
    /// time; after that LateUpdate does nothing.
    /// </summary>
    public bool raceFinished;
    /// <summary>
    /// Base top speed, copied from the first player's car in StartRace.
    /// </summary>
    public float maxSpeed;
    /// <summary>
    /// New particles are inserted at index 0 and removed by Kill while FrameUpdate iterates.
    /// </summary>
    private List<Particle> particles;
    /// <summary>
    /// Time.time when the countdown ended; finish times and the solo timer are measured from it.
    /// </summary>
    private float raceTimer;

    [System.Serializable]
    public class Player{
        public sCarController car;
        public sPathFinder navigation;
        public sCameraController camController;
        public Camera cam;
        public PlayerInput input;
        public sAutopilot autopilot;
        public int index;
        public int checkpoint;
        public int placment;
        public float distanceLeft;
        public bool finished;
        public float finishTime;
        public float boost;
        public int lapsCompleted;

        /// <summary>
        /// Finds the path finder, camera controller, camera, autopilot and input under o, and takes
        /// the car from the path finder.
        /// </summary>
        public Player(int index, GameObject o, Race race, Color color)
        {
            this.index = index;

            this.navigation = o.GetComponentInChildren<sPathFinder>();
            this.car = this.navigation.car;
            this.camController = o.GetComponentInChildren<sCameraController>();
            this.cam = o.GetComponentInChildren<Camera>();
            ParticleSystem p = this.camController.gameObject.GetComponentInChildren<ParticleSystem>();
            // Puts this player's camera particle system on layer 20 + index and adds that layer to
            // this player's camera mask, e.g. player 2 uses layer 22; index must stay below 12 to
            // stay within Unity's 32 layers.
            int layer = 20 + index;
            p.gameObject.layer = layer;
            this.cam.cullingMask |= 1 << layer;

            this.autopilot = o.GetComponentInChildren<sAutopilot>();
            this.input = o.GetComponentInChildren<PlayerInput>();
            this.checkpoint = 0;
            // Targets checkpoint 1 and sets checkpoint 0 as both current and previous closest
            // node, so the first path runs from the start checkpoint to the next one.
            this.navigation.SetDestination(race.checkpoints[this.checkpoint + 1]);
            this.navigation.currentClosestNode = race.checkpoints[this.checkpoint];
            this.navigation.previousClosestNode = this.navigation.currentClosestNode;
            this.navigation.PathTowardsDestination();

            // Start spot is chosen by index, so race.startLocations needs one per player.
            this.car.transform.position = race.startLocations[index].position;

            this.car.transform.LookAt(car.transform.position + race.transform.forward);
            this.car.FlipCar();
            // Tints the body material's _BaseColor with this player's color.
            this.car.GetComponentInChildren<RotationRounding>().GetComponentInChildren<Renderer>().material.SetColor("_BaseColor", color);
        }

    }

    public void Init(MiniRenderer R)
    {
        this.R = R;
        this.particles = new List<Particle>();
    }

    private void LateUpdate()
    {
        // Nothing to track once the race is over or before any player exists.
        if (this.raceFinished || this.players.Count == 0)
        {
            return;
        }
        UpdateCheckPoints();
        AssignPositions();
        // Until the countdown ends, horizontal velocity is zeroed while vertical is kept,
        // autopilot cars get zero input, and boost eases toward the throttle input at rate 2 ×
        // deltaTime; the third countdown beat reads that boost.
        if (!this.raceStarted)
        {
            foreach (Player p in this.players)
            {
                p.car.rb.linearVelocity = new Vector3(0, p.car.rb.linearVelocity.y, 0);
                p.autopilot.resetTimer = 0;
                if(p.autopilot.autoPilotEnabled)
                    p.car.SetInput(Vector2.zero);
                p.boost = Mathf.Lerp(p.boost, p.car.input.y, Time.deltaTime * 2);

            }
        }
    }

    /// <summary>
    /// Stops the cutscene and every package monitor, destroys the checkpoint markers and each
    /// player's root object (the path finder's parent), and clears the flags and player list.
    /// </summary>
    public void ResetRace()
    {
        this.StopAllCoroutines();
        foreach (GameObject o in this.checkpointVisuals)
        {
            Destroy(o);
        }

        foreach (Player p in this.players)
        {
            Destroy(p.navigation.transform.parent.gameObject);
        }
        this.raceStarted = false;
        this.raceFinished = false;

        this.players = new List<Player>();
    }

    public void StartRace(Race race, GameObject[] playerObjects)
    {
        this.players = new List<Player>();

        for (int i = 0; i < playerObjects.Length; i++)
        {
            // Player i uses playerColors[i] and race.startLocations[i].
            Player p = new Player(i, playerObjects[i], race, this.playerColors[i]);

            this.players.Add(p);
            // One package monitor per player; ResetRace stops them all.
            StartCoroutine(MonitorPackages(p));

        }
        this.maxSpeed = players[0].car.maxSpeed;

        // If a radio exists it follows the first player's car.
        sRadioSystem radio = GameObject.FindAnyObjectByType<sRadioSystem>();
        if(radio != null)
        {
            radio.car = players[0].car;
        }

        this.race = race;
        checkpointVisuals = new List<GameObject>();
        // The marker sits on the last checkpoint and faces its second connection, so that node
        // needs at least two connections.
        GameObject g = GameObject.Instantiate(this.checkpointPrafab, race.checkpoints[race.checkpoints.Length - 1].transform.position, Quaternion.identity);
        g.transform.LookAt(race.checkpoints[race.checkpoints.Length - 1].connections[1].transform.position);
        checkpointVisuals.Add(g);

        // The cutscene always plays on the first player's camera.
        StartCoroutine(StartingCutScene(this.players[0]));
    }

    public void FrameUpdate()
    {

        // Runs back to front because Display may Kill the current particle, and removing index i
        // leaves lower indices where they were.
        for (int i = particles.Count - 1; i >= 0; i--)
        {
            this.particles[i].Display();
        }
        if (this.raceStarted){

            foreach (Player p in this.players)
            {
                DrawPlayerHUD(p);
            }
        }

        // Presents everything drawn above.
        R.Display();
    }

    public void DrawPlayerHUD(Player p)
    {
        // Converts the camera's normalized viewport rect to renderer pixels and flips y, since
        // Unity viewports count from the bottom; e.g. a bottom-half rect (0,0,1,0.5) on a 200-high
        // renderer gives y = 200 − 100 − 0 = 100.
        Rect pRect = p.cam.rect;
        Rect screenRect = new Rect(pRect.x * R.width, pRect.y * R.height, pRect.width * R.width, pRect.height * R.height);
        screenRect.y = R.height - screenRect.height - screenRect.y;

        // placment indexes this list.
        string[] perf = new string[] { "1st", "2nd", "3rd", "4th" };
        // A finished player sees their placement centered with the finish time below it, shown for
        // 0.75 of every second so it blinks.
        if (p.finished)
        {
            R.put(perf[p.placment], screenRect.x + screenRect.width/2 - 12, screenRect.y + screenRect.height/2 - 9);

            string time = GetTime(p.finishTime);

            if(Time.time % 1 < 0.75f)
            {
                R.put(time, screenRect.x + screenRect.width / 2 - time.Length * 4, screenRect.y + screenRect.height / 2 + 1);
            }
            return;
        }
        // Placement goes bottom-left and, for multi-lap races, the current lap goes bottom-right,
        // e.g. lapsCompleted 1 of 3 shows "2/3"; widths assume 8 pixels per character.
        R.put(perf[p.placment], screenRect.x + 4, screenRect.y +screenRect.height - 10);
        if (this.totalLaps > 1)
        {
            string lapText = (p.lapsCompleted + 1).ToString() + "/" + this.totalLaps.ToString();
            R.put(lapText, screenRect.x + screenRect.width - lapText.Length * 8 - 4, screenRect.y + screenRect.height - 10);
        }

        DrawDirections(p, screenRect);
        // In a solo race a running timer is shown bottom-center.
        if(players.Count == 1)
            R.put(GetTime(Time.time - raceTimer), screenRect.x + screenRect.width / 2 - 32, screenRect.y + screenRect.height - 10);
    }

    public void DrawDirections(Player p, Rect rect)
    {

        // The target is the first link's from node unless the car is closer to the link's to node
        // than the link's own length.
        sPathFinder.Link currentLink = p.navigation.currentPath[0] ;

        sMapNode target = currentLink.from;
        if(Vector3.Distance(p.car.transform.position, currentLink.to.transform.position) < currentLink.distance)
        {
            target = currentLink.to;
        }

        Vector3 targetDir = (target.transform.position - p.car.transform.position).normalized;

        // If velocity points more than 120° away from the target (dot < −0.5), only the wrong-way
        // sprite is drawn.
        if(Vector3.Dot(p.car.rb.linearVelocity.normalized, targetDir) < -0.5f)
        {
            R.spr(176, 48, rect.x + rect.width/2 - 8, rect.y + rect.height / 2 - 32, 16, 16);
            return;
        }

        // Joins the current path with the stored paths of every remaining checkpoint leg to look
        // ahead for the next junction.
        List<sPathFinder.Link> links = new List<sPathFinder.Link>();
        links.AddRange(p.navigation.currentPath);
        for (int i = p.checkpoint; i < race.checkpoints.Length-1; i++)
        {
            links.AddRange(race.paths[i]);
        }

        sMapNode direction = null;
        float angle = 0;

        float junctionDistance = 0;
        for (int i = 0; i < links.Count; i++)
        {

            Debug.DrawLine(links[i].from.transform.position, links[i].to.transform.position, Color.green);
            // The first node with more than two connections counts as the junction; the search
            // stops there.
            if (links[i].from.connections.Count > 2)
            {

                // The approach point is the previous link's start, or the previous closest node
                // for the first link.
                Vector3 lastPos = i != 0 ? links[i-1].from.transform.position : p.navigation.previousClosestNode.transform.position;

                // This vector points back along the approach, so going straight gives about ±180
                // degrees and a negative angle means a right turn.
                Vector3 from = lastPos-links[i].from.transform.position;
                Vector3 to = links[i].to.transform.position- links[i].from.transform.position;

                direction = links[i].from;
                angle = Vector3.SignedAngle(from, to, Vector3.up);
                // Sums the length from the junction to the end of the joined path.
                for(int j = i; j < links.Count; j++)
                {
                    junctionDistance+= links[j].distance;
                    Debug.DrawLine(links[j].from.transform.position, links[j].to.transform.position, Color.red);
                }
                break;
            }
        }

        if (!direction)
        {
            return;
        }

        // Subtracting the length after the junction from distanceLeft gives the distance still to
        // drive before the junction.
        junctionDistance = p.distanceLeft - junctionDistance;
        // The arrow shows only within 50 units; under 20 it is hidden half of every 0.2 s so it
        // blinks; past the junction (negative) it is hidden.
        if(junctionDistance > 50)
        {
            return;
        }

        if(junctionDistance < 20 && Time.time % 0.2f < 0.1f)
        {
            return;
        }
        if(junctionDistance < 0)
        {
            return;
        }

        // The angle's sign picks mirroring; near-straight junctions (|angle| ≥ 135) use row 0 at y
        // 16, sharper turns row 1 at y 32, e.g. −90 draws row 1 mirrored for a right turn.
        bool right = angle < 0;

        float spriteRow = 0;
        if (Mathf.Abs(angle) < 135)
        {
            spriteRow = 1;
         }


        R.spr(176, 16 + spriteRow * 16, rect.x + rect.width / 2 - 8, rect.y + rect.height / 2 - 32, 16, 16, right);
    }

    /// <summary>
    /// Gives whole minutes, a colon, then seconds mod 60 padded to two characters; GetTime passes
    /// whole seconds, so 75 gives "1:15".
    /// </summary>
    public string GetMinutes(float secconds)
    {
        string minutes = ((int)secconds/60) + ":";

        string seconds = (secconds % 60).ToString();
        if (seconds.Length < 2)
            seconds = "0" + seconds;

        return minutes + seconds;
    }

    public string GetMillis(float secconds)
    {
        // Hundredths of a second, padded to two digits, e.g. 75.37 → floor(7537) % 100 = 37, and
        // 75.05 → "05"; GetTime(75.37) is "1:15:37".
        string millis = (Mathf.Floor(secconds * 100)%100).ToString();
        if (millis.Length < 2)
            millis = "0" + millis;

        return millis;
    }

    public string GetTime(float secconds)
    {
        return GetMinutes(Mathf.FloorToInt(secconds)) + ":" + GetMillis(secconds);
    }

    /// <summary>
    /// Makes this player's camera full-screen and on top with its controller off and all autopilots
    /// off, pans the view once around, shrinks the camera back to its old rect over one second,
    /// runs a three-beat countdown, then starts the race and launches the cars.
    /// </summary>
    IEnumerator StartingCutScene(Player p)
    {
        raceStarted = false;


        Rect oldCamRect = p.cam.rect;
        p.cam.rect = new Rect(0, 0, 1, 1);
        p.cam.depth += 1;
        p.camController.enabled = false;

        foreach (Player otherPlayer in this.players)
        {
            otherPlayer.autopilot.enabled = false;
        }

        Vector3 fwd = p.car.transform.forward;
        float angle = 0;
        while (angle < 360)
        {
            // 360 / 6 gives 60 degrees per second, so the pan lasts about six seconds.
            angle += Time.deltaTime * (360 / 6);
            // Flattening the start direction keeps the pan horizontal.
            fwd.y = 0;
            Vector3 newDir = Quaternion.AngleAxis(angle, Vector3.up) * fwd.normalized;

            p.camController.transform.LookAt(p.camController.transform.position + newDir);

            yield return null;
        }

        p.camController.enabled = true;

        float t = 0;
        float duration = 1;
        while (t < duration)
        {
            t += Time.deltaTime;
            Vector2 pos = Vector2.Lerp(new Vector2(0, 0), new Vector2(oldCamRect.x, oldCamRect.y), t / duration);
            Vector2 scale = Vector2.Lerp(new Vector2(1,1), new Vector2(oldCamRect.width, oldCamRect.height), t / duration);
            p.cam.rect = new Rect(pos, scale);

            yield return null;
        }

        // Indexed by player index; stays zero for players whose boost is not positive.
        float[] boosts = new float[this.players.Count];

        for (int i = 0; i < 3; i++)
        {
            // Countdown sprites come from cells at x 128, 144 and 160 on row 48.
            Rect pSrpite = new Rect(128 + 16 * i, 48, 16, 16);
            // Particle adds itself to the list; this one rises 24 pixels from screen center.
            new Particle(this, pSrpite, new Vector2(R.width/2 - 8, R.height/2 - 8), new Vector2(R.width/2-8, R.height/2-8- 24), 1, 1.5f);

            foreach(Player otherPlayer in this.players)
            {
                // Each beat, each autopilot is switched on with even chance, so AI cars can start
                // creeping before the end.
                if (Random.Range(0f, 1f) > 0.5f)
                {
                    otherPlayer.autopilot.enabled = true;
                }
            }

            //apply forces
            if(i == 2)
            {
                foreach (Player otherPlayer in this.players)
                {
                    if(otherPlayer.boost > 0)
                    {
                        // Launch strength is 1 − boost, e.g. boost 0.3 gives 0.7.
                        boosts[otherPlayer.index] = 1 - otherPlayer.boost;
                        Debug.Log(otherPlayer.boost);
                    }
                }
            }


            yield return new WaitForSeconds(1);
        }

        this.raceStarted = true;
        this.raceTimer = Time.time;

        foreach (Player otherPlayer in this.players)
        {
            otherPlayer.autopilot.enabled = true;
        }

        for (int i = 0; i < boosts.Length; i++)
        {
            // Each car gets an impulse of boostForce × its value along its forward axis, e.g. 100
            // × 0.7 = 70.
            players[i].car.rb.AddForce(this.boostForce * boosts[i] * players[i].car.transform.forward, ForceMode.Impulse);
        }

    }

    /// <summary>
    /// Moves each unfinished player through checkpoints and laps, applies catch-up speed, records
    /// finishes, and ends the race when everyone is done.
    /// </summary>
    void UpdateCheckPoints()
    {
        int finished = 0;
        float maxFinishTime = 0;
        foreach (Player p in players)
        {

            // Finished players are only counted, and the latest finish time is kept for the end
            // delay.
            if (p.finished)
            {
                finished++;
                if (p.finishTime > maxFinishTime)
                {
                    maxFinishTime = p.finishTime;
                }
                continue;
            }

            if (players.Count > 1 && this.hasCatchUp)
            {

                // Eases the car's top speed toward base plus its placement's catch-up value.
                p.car.maxSpeed = Mathf.Lerp(p.car.maxSpeed, maxSpeed + catchUp[p.placment], Time.deltaTime * 2);
            }

            p.distanceLeft = GetDistanceLeft(p);

            float dist = Vector3.Distance(p.car.transform.position, race.checkpoints[p.checkpoint].transform.position);
            // A checkpoint is reached when the car is within 8 units of it or the path finder's
            // closest node is that checkpoint.
            if(dist > 8 && p.navigation.currentClosestNode != race.checkpoints[p.checkpoint])
            {
                continue;
            }

            // The last checkpoint needs the car within 6 units and counts a lap.
            if(p.checkpoint == (race.checkpoints.Length-1))
            {

                if(dist > 6)
                {
                    continue;
                }
                p.lapsCompleted++;

                // Another lap starts with a "Lap N" or "Final Lap" banner; checkpoint resets to 0
                // and the increment below makes 1 the next target.
                if(p.lapsCompleted < totalLaps)
                {

                    string text = "Lap " + (p.lapsCompleted+1).ToString();

                    if(p.lapsCompleted == totalLaps-1)
                    {
                        text = "Final Lap";
                    }
                    TextOnPlayerScreen(text, p);
                    //Start a new Lap
                    p.checkpoint = 0;

                }
                else
                {
     
                    // On finishing, control, autopilot and camera control are switched off and
                    // input zeroed.
                    p.input.enabled = false;
                    p.autopilot.enabled = false;
                    p.camController.enabled = false;
                    p.car.SetInput(Vector2.zero);
                    p.finished = true;
                    // Sets finished players' distanceLeft to placement × 0.1 (0, 0.1, 0.2…), which
                    // FindFirst uses to order finishers.
                    p.distanceLeft = 0 + p.placment * 0.1f;
                    p.finishTime = Time.time - this.raceTimer;
                    continue; 
                }


            }
            p.checkpoint++;

            p.navigation.SetDestination(race.checkpoints[p.checkpoint]);
            p.navigation.PathTowardsDestination();

        }
        // Ends the race two seconds after the slowest finish time and toggles the pause system.
        if(finished == this.players.Count && Time.time-raceTimer - maxFinishTime > 2){
            this.raceFinished = true;
            PauseSystem.pauseSystem.TogglePaused();
        }
    }

    /// <summary>
    /// Each time the payload pivot becomes empty it spawns a package after one second; after the
    /// first spawn it waits 0.5 s and resets the car first. The finished check runs only after each
    /// spawn.
    /// </summary>
    IEnumerator MonitorPackages(Player p)
    {
        bool spawnedOnce = false;
        while (!p.finished)
        {
            yield return new WaitUntil(()=> p.car.payloadPivot.childCount == 0);
            if (spawnedOnce)
            {
                yield return new WaitForSeconds(0.5f);
                p.navigation.ResetCar();
            }
            spawnedOnce = true;
            yield return new WaitForSeconds(1.0f);
            SpawnPackage(p);
        }
    }

    public void SpawnPackage(Player p)
    {
        GameObject.Instantiate(race.payload, p.car.payloadPivot);
        SpawnPoofParticles(p.car.payloadPivot);
    }

    void SpawnPoofParticles(Transform t)
    {
        // The poof is created at the pivot, then unparented so it stays where it was spawned.
        GameObject poof = GameObject.Instantiate(this.poofPrefab, t);
        poof.transform.parent = null;
    }

    /// <summary>
    /// Repeatedly takes the leader out of a copy of the list, assigning placements 0, 1, 2… in
    /// order.
    /// </summary>
    void AssignPositions()
    {
        List<Player> players = new List<Player>(this.players);
        int currentPlacement = 0;
        while (players.Count > 0)
        {
            Player first = FindFirst(players);
            first.placment = currentPlacement;
            currentPlacement++;
            players.Remove(first);
        }
    }

    Player FindFirst(List<Player> players)
    {
        // Lap length is recomputed on every call.
        float lapLength = sPathFinder.PathLength(this.race.racePath);
        Player bestCanidate = null;
        foreach (Player p in players)
        {
            if (bestCanidate == null)
            {
                bestCanidate = p;
            }else
            {

                // Ranks by total remaining distance; e.g. with 3 laps of 500, one lap done and 200
                // left gives 200 + 3 × 500 = 1700, beating no laps and 100 left at 100 + 4 × 500 =
                // 2100. Ties keep the earlier player.
                float distToFinish = p.distanceLeft + (totalLaps - (p.lapsCompleted - 1)) * lapLength;
                float distToBest = bestCanidate.distanceLeft + (totalLaps - (bestCanidate.lapsCompleted - 1)) * lapLength;

                if (distToFinish < distToBest)
                {
                    bestCanidate = p;
                }
            }
        }
        return bestCanidate;
    }

    float GetDistanceLeft(Player player)
    {
        float targetDist = 0;
        // Adds the stored leg distances from the current checkpoint index to the end, then the
        // path finder's distance to its destination.
        for (int i = player.checkpoint; i < race.checkpoints.Length; i++)
        {
            targetDist += race.checkpointDistances[i];
        }
        return targetDist + player.navigation.DistanceToDestination();
    }

    void TextOnPlayerScreen(string text, Player p)
    {

        Rect pRect = p.cam.rect;
        Rect screenRect = new Rect(pRect.x * R.width, pRect.y * R.height, pRect.width * R.width, pRect.height * R.height);
        screenRect.y = R.height - screenRect.height - screenRect.y;

        // Centers the text in the player's viewport (8 pixels per character) and lets it rise 32
        // pixels over up to two seconds.
        float x = screenRect.x + screenRect.width/2 - text.Length * 4;
        float y = screenRect.y + screenRect.height/2 -8;
        new Particle(this, text, new Vector2(x, y), new Vector2(x, y-32), 1, 2);
    }

    /// <summary>
    /// A sprite or text that glides toward a target point and is removed when its time runs out or
    /// it gets within one pixel of the target. Both constructors add it to the manager's list.
    /// </summary>
    public class Particle
    {
        public Vector2 pos;
        public Vector2 targetPos;
        public float speed;
        public string text = "";
        public float duration;
        public Rect sprite;

        RaceManager M;
        MiniRenderer R;

        float t;

        public Particle(RaceManager M, Rect sprite, Vector2 pos, Vector2 targetPos, float speed, float duration)
        {
            this.M = M;
            this.R = this.M.R;
            this.pos = pos;
            this.targetPos = targetPos;
            this.speed = speed;
            this.sprite = sprite;

            this.duration = duration;
            this.t = duration;
            this.M.particles.Insert(0, this);
        }

        public Particle(RaceManager M, string text, Vector2 pos, Vector2 targetPos, float speed, float duration)
        {
            this.M = M;
            this.R = this.M.R;
            this.pos = pos;
            this.targetPos = targetPos;
            this.speed = speed;
            this.text = text;
            this.duration = duration;
            this.t = duration;
            this.M.particles.Insert(0, this);
        }

        public void Display()
        {
            // Lerping by deltaTime × speed moves a fixed fraction of the remaining gap each frame,
            // so motion slows near the target; within one pixel the timer is zeroed and it dies
            // after this draw.
            this.pos = Vector2.Lerp(this.pos, this.targetPos, Time.deltaTime * speed);
            if(Vector2.Distance(this.pos, this.targetPos) < 1)
            {
                this.t = 0;
            }
            // An empty text means the sprite rect is drawn.
            if (this.text != "")
            {
                R.put(this.text, this.pos.x, this.pos.y);
            }
            else
            {
                this.R.spr(sprite.x, sprite.y, this.pos.x, this.pos.y, sprite.width, sprite.height);
            }

            this.t -= Time.deltaTime;
            if (t <= 0)
            {
                Kill();
            }
        }

        public void Kill()
        {
            M.particles.Remove(this);
        }
    }
}
