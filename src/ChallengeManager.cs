using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The timed deliveries of the job board. jobBoard sends StartChallenge at the first pickup and
/// CompleteChallenge or CancelChallenge at the end; a completed run's time is kept as the best
/// time in the save store, and a best time within timeToBeat marks the challenge complete.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
    public List<Challenge> challenges;

    Transform car;
    Challenge current;
    float startTime;

    [Serializable]
    public class Challenge
    {
        public string name;
        /// <summary>
        /// Shown one-based after the name.
        /// </summary>
        public int index;
        /// <summary>
        /// Stars out of 5.
        /// </summary>
        public int difficulty;
        /// <summary>
        /// Seconds.
        /// </summary>
        public int timeToBeat;
        public ShopInfo shop;
        public sMapNode destination;
        public GameObject payloadPrefab;
        public Record set = new Record();
    }

    /// <summary>
    /// bestTime is in seconds, 0 until a run is completed.
    /// </summary>
    [Serializable]
    public class Record
    {
        public bool complete;
        public float bestTime;
    }

    void Start()
    {
        car = FindFirstObjectByType<sCarController>().transform;

        foreach (var challenge in challenges)
        {
            challenge.set.bestTime = sSaveSystem.GetFloat(Key(challenge));
            challenge.set.complete = challenge.set.bestTime > 0 && challenge.set.bestTime <= challenge.timeToBeat;
        }
    }

    /// <summary>
    /// Up to count challenges, nearest shop to the truck first.
    /// </summary>
    public List<Challenge> GetClosestChallenges(int count)
    {
        return challenges.OrderBy(c => Vector3.Distance(c.shop.transform.position, car.position)).Take(count).ToList();
    }

    void StartChallenge(Challenge challenge)
    {
        current = challenge;
        startTime = Time.time;
    }

    void CompleteChallenge(Challenge challenge)
    {
        if (challenge != current)
            return;
        current = null;

        float time = Time.time - startTime;
        if (challenge.set.bestTime == 0 || time < challenge.set.bestTime)
        {
            challenge.set.bestTime = time;
            sSaveSystem.SetFloat(Key(challenge), time);
        }
        challenge.set.complete = challenge.set.bestTime <= challenge.timeToBeat;
    }

    void CancelChallenge(Challenge challenge)
    {
        current = null;
    }

    static string Key(Challenge challenge)
    {
        return "challenge_" + challenge.name + "_" + challenge.index;
    }
}
