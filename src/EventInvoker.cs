using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutine runner on the GameMain object, so routines outlive the scenes that start them.
/// Parallel routines start at once side by side; serial routines run one after another.
/// </summary>
public class EventInvoker : SingletonMonoBehaviour<EventInvoker>
{
    /// <summary>
    /// A running parallel routine; m_isForcedEnd marks the ones ForcedEnd stops.
    /// </summary>
    private class Routine
    {
        public Coroutine m_coroutine;
        public bool m_isForcedEnd;
    }

    private List<Routine> m_routines = new List<Routine>();
    private Queue<IEnumerator> m_serialRoutines = new Queue<IEnumerator>();
    private bool m_isSerialRunning;

    /// <summary>
    /// Starts routine now, beside the others, and calls onFinished when it ends (not when it is
    /// stopped). isForcedEnd lets ForcedEnd stop it (the skippable boss intro).
    /// </summary>
    public void AddCoroutineParallel(IEnumerator routine, Action onFinished = null, bool isForcedEnd = false)
    {
        var entry = new Routine();
        entry.m_isForcedEnd = isForcedEnd;
        m_routines.Add(entry);
        entry.m_coroutine = StartCoroutine(runParallel(routine, onFinished, entry));
    }

    /// <summary>
    /// Queues routine to run after every routine queued before it.
    /// </summary>
    public void AddCoroutineSerial(IEnumerator routine)
    {
        m_serialRoutines.Enqueue(routine);
        if (!m_isSerialRunning)
        {
            m_isSerialRunning = true;
            StartCoroutine(runSerial());
        }
    }

    /// <summary>
    /// True while any routine, parallel or serial, is still running or queued.
    /// </summary>
    public bool IsActiveCoroutin()
    {
        return m_routines.Count > 0 || m_isSerialRunning;
    }

    /// <summary>
    /// Stops every routine and empties the serial queue (retry, game over).
    /// </summary>
    public void StopAll()
    {
        StopAllCoroutines();
        m_routines.Clear();
        m_serialRoutines.Clear();
        m_isSerialRunning = false;
    }

    /// <summary>
    /// Stops the routines started with isForcedEnd (event skip).
    /// </summary>
    public void ForcedEnd()
    {
        for (int i = m_routines.Count - 1; i >= 0; i--)
        {
            if (m_routines[i].m_isForcedEnd)
            {
                StopCoroutine(m_routines[i].m_coroutine);
                m_routines.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Steps routine here, so stopping this coroutine also stops routine.
    /// </summary>
    private IEnumerator runParallel(IEnumerator routine, Action onFinished, Routine entry)
    {
        while (routine.MoveNext())
        {
            yield return routine.Current;
        }

        m_routines.Remove(entry);
        if (onFinished != null)
        {
            onFinished();
        }
    }

    private IEnumerator runSerial()
    {
        while (m_serialRoutines.Count > 0)
        {
            var routine = m_serialRoutines.Dequeue();
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        m_isSerialRunning = false;
    }
}
