/*
 * Runs the end-of-delivery results screen and the coin animations used for cash payments.
 * SetupStats or a caller-supplied array fills the rows. DoSequence then reveals one row every 0.25
 * s and spawns a coin pile for each row through PlaceMoney. After a pause the piled coins join the
 * shared moneys list and fly to (90, 188), and the summed row prices go to the HUD as payment.
 * Draw has to be called each frame by its owner: it animates every loose coin and, while
 * showResults is set, also draws the rows and piles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeliveryResults : MonoBehaviour
{
    sHUD hud;
    jobBoard jobs;
    MiniRenderer R;

    /// <summary>
    /// Rows of the results screen; statsShown counts how many have been revealed so far.
    /// </summary>
    Stat[] stats;
    float totalEarned;
    float tipEarnings;
    int statsShown;
    public bool showResults = false;

    float maskY;

    /// <summary>
    /// One coin list per row; these coins are stacked and drawn only while showResults is set.
    /// </summary>
    List<List<Money>> moneyPiles;
    /// <summary>
    /// Coins in this list are animated by Draw every frame whatever showResults is; Money.Draw
    /// removes a coin from it when it arrives.
    /// </summary>
    List<Money> moneys;

    /// <summary>
    /// Indexed by coin type 0 to 5, so at least six clips are needed.
    /// </summary>
    public AudioClip[] coinSounds;
    /// <summary>
    /// DoSequence plays indices 1 through 6, so at least seven clips are needed.
    /// </summary>
    public AudioClip[] sounds;

    /// <summary>
    /// Divides the delivery mass when it is turned into the displayed kilogram figure.
    /// </summary>
    float maxCapacity;


    public bool paying = false;
    /// <summary>
    /// One result row: label, display text and money amount; showStat turns on the value column
    /// once the row's coin pile has been spawned.
    /// </summary>
    public class Stat
    {
        public string name;
        public string stat;
        public float price;
        public bool showStat;

        public Stat(string name, string stat, float price)
        {
            this.name = name;
            this.stat = stat;
            this.price = price;
        }
    }

    /// <summary>
    /// A single coin or note sprite with its own motion. It either falls and bounces on a ground
    /// line, or, once it has a nonzero target, flies toward that target.
    /// </summary>
    public class Money
    {
        public Rect r;
        Rect spr;
        public float value;
        public int type;
        public Vector2 velocity;

        public Vector2 target = Vector2.zero;
        
        /// <summary>
        /// Positive values mark money arriving for the player, and only those call AddMoney on
        /// arrival.
        /// </summary>
        public int direction = 1;

        public DeliveryResults D;

        /// <summary>
        /// Set after a type -1 marker's first bounce, which turns off further ground collision for
        /// it.
        /// </summary>
        bool bounced = false;

        bool playedSound = false;
        /// <summary>
        /// Types 0 to 5 select the size, sprite-sheet cell and value; any other type, such as the
        /// -1 marker, keeps the 4x4 cell at (232, 56) and a value of 0.
        /// </summary>
        public Money(DeliveryResults D, Vector2 position, int type, int direction)
        {
            this.D = D;
            this.type = type;

            this.direction = direction;

            // The integer Random.Range excludes its upper bound, so x shifts by 0, 1 or 2.
            position.x += Random.Range(0, 3);

            velocity = new Vector2(0f, 4f);

            Vector2 size = new Vector2(4, 4);

            if(type == 0)
            {
                size = new Vector2(6, 6);
            }
            else if(type == 1)
            {
                size = new Vector2(5, 5);
            }
            else if(type == 2)
            {
                size = new Vector2(7, 7);
            }
            else if(type == 3)
            {
                size = new Vector2(8, 8);
            }
            else if(type == 4)
            {
                size = new Vector2(9, 9);
            }
            else if(type == 5)
            {
                size = new Vector2(16, 11);
            }

            Vector2 sprPosition = new Vector2(232, 56);
            if(type == 0)
            {
                sprPosition = new Vector2(240, 56);
            }
            else if(type == 1)
            {
                sprPosition = new Vector2(246, 56);
            }
            else if(type == 2)
            {
                sprPosition = new Vector2(241, 48);
            }
            else if(type == 3)
            {
                sprPosition = new Vector2(233, 48);
            }
            else if(type == 4)
            {
                sprPosition = new Vector2(224, 48);
            }
            else if(type == 5)
            {
                sprPosition = new Vector2(208, 48);
            }

            // Types 0 to 5 are worth 0.05, 0.1, 0.25, 1, 2 and 5, the same denominations
            // PlaceMoney breaks amounts into.
            value = 0;
            if(type == 0)
            {
                value = 0.05f;
            }
            else if(type == 1)
            {
                value = 0.1f;
            }
            else if(type == 2)
            {
                value = 0.25f;
            }
            else if(type == 3)
            {
                value = 1f;
            }
            else if(type == 4)
            {
                value = 2f;
            }
            else if(type == 5)
            {
                value = 5f;
            }

            spr = new Rect(sprPosition, size);
            r = new Rect(position, size);
        }
        /// <summary>
        /// Launches the coin away from the target at a random integer speed of 40 to 79; Draw's
        /// acceleration toward the target then bends it back, so the coin recoils before it flies
        /// in.
        /// </summary>
        public void SetTarget(float x, float y)
        {
            target = new Vector2(x, y);
            Vector2 dir = target - r.position;
            velocity = -dir.normalized * Random.Range(40, 80);
        }
        /// <summary>
        /// Advances the coin one frame, draws it, and returns the ground height for the next coin
        /// in the same pile.
        /// </summary>
        public float Draw(float ground)
        {
            // A zero target means falling mode, so a coin can never fly to exactly (0, 0).
            if(target != Vector2.zero)
            {
                Vector2 dir = target - r.position;
                
                // Constant acceleration of 400 units/s² toward the target.
                velocity += Time.deltaTime * 400f * dir.normalized;
                r.position += velocity * Time.deltaTime;

                // A coin counts as arrived within 32 units rather than on contact; because it is
                // removed here, the caller iterates the list backward.
                if(dir.magnitude < 32)
                {
                    if(direction > 0)
                    {
                        D.AddMoney(this);
                    }
                    // Coins still sitting in a pile are not in moneys, so this removal does
                    // nothing for them.
                    D.moneys.Remove(this);
                    if(type >= 0)
                    {
                        D.hud.audioSource.PlayOneShot(D.coinSounds[type], 0.5f);
                    }
                    
                }
            }else{
                // Falling mode uses only the vertical component, with gravity of 150 units/s².
                velocity.y += 150 * Time.deltaTime;
                r.y += velocity.y * Time.deltaTime;

                if(r.y + r.height > ground && bounced == false)
                {
                    // The coin reflects upward at a fifth of its impact speed and snaps to the
                    // ground, so each bounce is smaller; the sound plays only on the first.
                    velocity.y = Mathf.Abs(velocity.y) * -0.2f;
                    r.y = ground - r.height;

                    if(playedSound == false && type >= 0)
                    {
                        D.hud.audioSource.PlayOneShot(D.coinSounds[type]);
                        playedSound = true;
                    }

                    // A type -1 marker bounces once and gets a random integer sideways speed from
                    // -10 to 9.
                    if(type < 0)
                    {
                        velocity.x = Random.Range(-10, 10);
                        bounced = true;
                    }

                }
            }

            D.R.spr(spr.x, spr.y, Mathf.Round(r.x), Mathf.Round(r.y), spr.width, spr.height);

            // Example: with a pile starting at ground 160, the first coin rests on 160, the second
            // on 156 and the third on 152.
            return ground - 4;
        }
    }
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Unity runs an IEnumerator Start as a coroutine; every field is assigned before the final
        // wait, so that wait delays none of this setup.
        hud = GetComponentInParent<sHUD>();
        R = GetComponentInParent<MiniRenderer>();

        jobs = FindFirstObjectByType<jobBoard>();

        moneyPiles = new List<List<Money>>();

        moneys = new List<Money>();

        paying = false;

        maxCapacity = 3f;

        yield return new WaitForSeconds(4);
    }

    /// <summary>
    /// Builds the rows from InterSceneData and the job board before running the sequence.
    /// </summary>
    public void BeginSequence()
    {
        SetupStats();
        StartCoroutine(DoSequence());
    }

    /// <summary>
    /// Copies the array but not the Stat objects, so showStat is set on the caller's own instances.
    /// </summary>
    public void BeginSequence(Stat[] stats)
    {
        this.stats = new Stat[stats.Length];

        for(int i = 0; i < stats.Length; i ++)
        {
            this.stats[i] = stats[i];
        }

        StartCoroutine(DoSequence());
    }

    public IEnumerator DoSequence()
    {
        maxCapacity = 3f;

        // Resetting piles, revealed rows and capacity lets a repeated sequence start from an empty
        // screen.
        moneyPiles.Clear();

        showResults = true;

        statsShown = 0;

        maskY = 0;

        hud.audioSource.PlayOneShot(sounds[5]);

        float totalValue = 0;

        for(int i = 0; i < stats.Length; i ++)
        {
            yield return new WaitForSeconds(0.25f);
            statsShown ++;

            if(stats[i].price > 0)
            {
               // Rows with a positive price play clip 4 minus the row index, so three rows use
               // clips 4, 3 and 2; zero or negative rows play clip 6.
               hud.audioSource.PlayOneShot(sounds[4 - i]); 
            }
            else
            {
                hud.audioSource.PlayOneShot(sounds[6]); 
            }

            stats[i].showStat = true;

            if(statsShown <= stats.Length)
            {
                List<Money> pile = new List<Money>();
                moneyPiles.Add(pile);
                int moneyPilesCount = moneyPiles.Count;

                // Piles sit 16 units apart, starting 16 units left of centre: with a width of 256,
                // piles one to three land at x 112, 128 and 144.
                float x = R.width / 2 - 32 + moneyPilesCount * 16;
                float y = R.height / 2 - 32;

                // The payment is the sum of the row prices, not totalEarned.
                totalValue += stats[i].price;
                // A zero target makes these coins fall into a pile instead of flying.
                StartCoroutine(PlaceMoney(stats[i].price, pile, x, y, Vector2.zero));
            }
        }

        yield return new WaitForSeconds(1.75f);

        // Moving the coins into moneys keeps them drawn after showResults goes false, and clearing
        // the piles stops them being drawn twice.
        for(int p = 0; p < moneyPiles.Count; p ++)
        {
            for(int m = 0; m < moneyPiles[p].Count; m ++)
            {
                Money money = moneyPiles[p][m];
                moneys.Add(money);
            }
            moneyPiles[p].Clear();
        }

        showResults = false;

        hud.DisplayText(LocalizationDictionary.Translate("Have an Easy day"), 3);
        hud.audioSource.PlayOneShot(sounds[1]);

        // Each coin launches 0.01 s after the previous one, so they leave in a stream.
        for(int i = 0; i < moneys.Count; i++)
        {
            moneys[i].SetTarget(90, 188);
            yield return new WaitForSeconds(0.01f);
        }
        

        yield return new WaitForSeconds(0.5f);

        // Payment is sent 0.5 s after the last launch, whether or not the coins have arrived.
        hud.ReceivePayment(totalValue);

    }

    /// <summary>
    /// Breaks an amount into coins greedily, largest denomination first, adding one coin per step
    /// with a pause between steps.
    /// </summary>
    public IEnumerator PlaceMoney(float value, List<Money> moneys, float x, float y, Vector2 target)
    {
        float[] values = new float[6]{5f, 2f, 1f, 0.25f, 0.1f, 0.05f};
        int[] types = new int[6]{5, 4, 3, 2, 1, 0};

        float delay = 0.1f;
        if(target.magnitude > 0.01)
        {
            delay = 0.01f;
        }
        
        // Gives 1 for a positive value and -1 for a negative one.
        int direction = (int)(Mathf.Abs(value) / value);

        value = Mathf.Abs(value);

        // A zero amount still gets one type -1 marker coin, so a zero row shows a pile.
        if(value == 0)
        {
            moneys.Add(new Money(this, new Vector2(x, y), -1, 0));
        }

        // Example: 8 yields a 5, a 2 and a 1. The loop ends once the remainder is 0.05 or less, so
        // a remainder that small produces no coin.
        while(value > 0.05f)
        {    
            for(int i = 0; i < values.Length; i ++)
            {
                if(values[i] <= value)
                {
                    value -= values[i];
                    moneys.Add(new Money(this, new Vector2(x, y), types[i], direction));
                    // Pile coins get a zero target here, which keeps them in falling mode.
                    moneys[moneys.Count - 1].SetTarget(target.x, target.y);

                    break;
                }
            }
            yield return new WaitForSeconds(delay);
        }
        
        yield return null;
    }

    /// <summary>
    /// Coins start at (90, 188) and fly to point, the reverse of CashEarn; a negative value gives
    /// them direction -1.
    /// </summary>
    public void CashPay(float value, Vector2 point)
    {
        StartCoroutine(PlaceMoney(value, moneys, 90, 188, point));
    }

    /// <summary>
    /// Coins start at point and fly to (90, 188), the same destination DoSequence uses.
    /// </summary>
    public void CashEarn(float value, Vector2 point)
    {
        StartCoroutine(PlaceMoney(value, moneys, point.x, point.y, new Vector2(90, 188)));
    }

    /// <summary>
    /// Loose coins are drawn first, so the rows and piles render over them.
    /// </summary>
    public void Draw()
    {
        // paying stays true until the last loose coin has arrived.
        paying = moneys.Count > 0;

        for(int i = moneys.Count - 1; i >= 0; i --)
        {
            moneys[i].Draw(R.height);
        }

        if(showResults == false)
        {
            return;
        }

        float x = R.width / 2;
        float y = R.height / 2 - 64;

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;

        R.fput(LocalizationDictionary.Translate("Delivery Results"), x, y - 24, 0, 13);

        // Only revealed rows are drawn: the label is right-aligned to end at the centre, the value
        // is left-aligned 8 units to its right, and rows are 12 units apart.
        for(int i = 0; i < Mathf.Min(stats.Length, statsShown); i ++)
        {
            Stat stat = stats[i];
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
            R.fput(stat.name, x, y, 0, 13);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            if(stat.showStat)
            {
                R.fput(stat.stat, x + 8, y, 0, 13);
            }
            y += 12;
        }

        for(int i = 0; i < moneyPiles.Count; i ++)
        {
            float groundY = R.height / 2 + 32;

            for(int m = 0; m < moneyPiles[i].Count; m ++)
            {
                groundY = moneyPiles[i][m].Draw(groundY);
            }
        }

        R.spr(8, 8, x, R.height / 2 - 64 - 24, 8, 8, false, 296, maskY);
    }

    /// <summary>
    /// The three rows are distance (base price plus per-km rate), weight (per-km rate times mass)
    /// and recoveries (the tip).
    /// </summary>
    public void SetupStats()
    {
        stats = new Stat[3];

        float distance = InterSceneData.GetFloat("deliveryDistance", 8.6f);
        float bonusDist = InterSceneData.GetFloat("deliveryBonusDistance", 1f);
        float dist = distance + bonusDist;
        float mass = InterSceneData.GetFloat("deliveryMass", 2f);

        // A negative mass is replaced by 1 before pricing.
        if(mass < 0)
        {
            mass = 1;
        }

        int recoveries = InterSceneData.GetInt("deliveryRecoveries", 0);
        
        // Each recovery takes one tipPrice off the tip, down to a floor of zero: maxTip 3 with 1
        // recovery gives 2 × tipPrice.
        tipEarnings = Mathf.Max(0, (jobs.maxTip - recoveries) * jobs.tipPrice);
        totalEarned = jobs.CalculatePrice(distance, bonusDist, mass);
        
        // Example with the defaults: mass 2 and capacity 3 give 2 / 3 × 350, which truncates to
        // 233.
        int kg = (int)(mass / maxCapacity * 350);

        // The distance row includes the bonus distance in both its text and its price.
        stats[0] = new Stat(LocalizationDictionary.Translate("distance"), LocalizationDictionary.Translate("# km").Replace("#", jobs.Round(dist).ToString()), dist * jobs.pricePerKM + jobs.priceBase);
        stats[1] = new Stat(LocalizationDictionary.Translate("weight"), LocalizationDictionary.Translate("# kg").Replace("#", kg.ToString()), dist * jobs.pricePerKM * mass);
        stats[2] = new Stat(LocalizationDictionary.Translate("recoveries"), recoveries.ToString(), tipEarnings);

        // totalEarned is used only by this log line, next to the sum of the first two row prices.
        Debug.Log(totalEarned.ToString() + " " + (stats[0].price + stats[1].price).ToString());
    }

    void AddMoney(Money money)
    {

    }

    void TakeMoney(Money money)
    {

    }
}
