/*
 * Runs coroutines on one MonoBehaviour with at most a fixed number active, queueing the rest in
 * arrival order. Each routine gets an increasing id. A wrapper removes a routine from the active
 * set when it ends and promotes the oldest waiting routine, and stopping an active routine
 * promotes one too. For example, with a limit of 3 and three active, a fourth call waits under id
 * 3 and starts once any of the three ends or is stopped.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class CoroutineManager
{
    MonoBehaviour mono;

    int coroutineLimit;
    int spawnRoutineID;

    public event Action OnStartRoutine;
    public event Action<int> OnStopRoutine;

    public event Action<int> OnEndRoutine;

    List<int> waitingList = new List<int>();
    Dictionary<int, IEnumerator> waitingDict = new Dictionary<int, IEnumerator>();
    Dictionary<int, Coroutine> loadingDict = new Dictionary<int, Coroutine>();

    public CoroutineManager(MonoBehaviour mono, int limit)
    {
        this.mono = mono;
        coroutineLimit = limit;
    }

    /// <summary>
    /// 启动协程
    /// </summary>
    public int StartCoroutine(IEnumerator routine)
    {
        int routineID = spawnRoutineID;
        if (loadingDict.Count < coroutineLimit)
        {
            var cor = mono.StartCoroutine(Wrapper(routineID, routine, LoadNextRoutine));
            loadingDict.Add(routineID, cor);

            if (OnStartRoutine != null)
                OnStartRoutine();
        }
        else
        {
            waitingList.Add(routineID);
            waitingDict.Add(routineID, routine);
        }
        // Post-increment returns the id just assigned, for example 0 on the first call, and moves
        // the counter on.
        return spawnRoutineID++;
    }
    /// <summary>
    /// 停止协程
    /// </summary>
    public void StopCoroutine(int routineID)
    {
        if (loadingDict.ContainsKey(routineID))
        {
            mono.StopCoroutine(loadingDict.GetValue(routineID));
            loadingDict.Remove(routineID);

            // Listeners get the count of routines still active or waiting, taken before the next
            // one is promoted.
            if (OnStopRoutine != null)
                OnStopRoutine(CurLoadingCount + CurWaitingCount);

            LoadNextRoutine();
        }
        else if (waitingDict.ContainsKey(routineID))
        {
            // A waiting routine is simply dropped from the queue; it never started, so no events
            // fire.
            waitingList.Remove(routineID);
            waitingDict.Remove(routineID);
        }
        else
        {
            // An unknown or already finished id only logs a warning.
            Debug.LogWarning("No " + routineID + " routine");
        }
    }

    IEnumerator Wrapper(int routineID, IEnumerator routine, Action callback)
    {
        yield return routine;

        loadingDict.Remove(routineID);

        if (OnEndRoutine != null)
            OnEndRoutine(CurLoadingCount + CurWaitingCount);

        callback();
    }

    void LoadNextRoutine()
    {
        if (waitingList.Count > 0 && loadingDict.Count < coroutineLimit)
        {
            int routineID = waitingList[0];

            var routine = waitingDict.GetValue(routineID);
            waitingList.RemoveAt(0);
            waitingDict.Remove(routineID);

            var cor = mono.StartCoroutine(Wrapper(routineID, routine, LoadNextRoutine));
            loadingDict.Add(routineID, cor);

            if (OnStartRoutine != null)
                OnStartRoutine();
        }
    }

    public int CurLoadingCount
    {
        get { return loadingDict.Count; }
    }

    public int CurWaitingCount
    {
        get { return waitingDict.Count; }
    }

    public MonoBehaviour Mono { get { return mono; } }
}
