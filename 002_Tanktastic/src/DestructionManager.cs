/*
 * Gathers every SimpleTree and SimpleDestruction present at Awake, listens to their fall and
 * destruct events, and re-raises them as one onDestruction event carrying a kind and index.
 * FallTree and DestructObject apply a destruction by index to matching objects not already on a
 * timer, scheduling recovery 60 seconds later. A coroutine checks once per second and calls
 * Recover on expired entries. Reset recovers everything at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DestructionManager : MonoBehaviour
{
    public enum DestructionKind : byte
    {
        Tree,
        Destruction
    }

    public delegate void OnDestruction(DestructionManager.DestructionKind kind, int index, UnityEngine.Vector3 direction);

    private bool running = false;

    private readonly List<SimpleTree> trees = new List<SimpleTree>();
    private readonly List<SimpleDestruction> destructions = new List<SimpleDestruction>();
    private readonly Dictionary<DamageReceiver, float> timers = new Dictionary<DamageReceiver, float>();

    public event OnDestruction onDestruction;

    public void Awake()
    {
        // FindObjectsOfType only returns active objects loaded at this moment, so objects spawned
        // later are never tracked.
        trees.AddRange(FindObjectsOfType(typeof(SimpleTree)).Cast<SimpleTree>().ToList());
        destructions.AddRange(FindObjectsOfType(typeof(SimpleDestruction)).Cast<SimpleDestruction>().ToList());
        foreach (var tree in trees)
        {
            tree.OnFall += OnFall;
        }
        foreach (var destruction in destructions)
        {
            destruction.OnDestruct += OnDestruct;
        }
        running = true;
        StartCoroutine(CheckTimer());
    }

    private IEnumerator CheckTimer()
    {
        while (running)
        {
            yield return new WaitForSeconds(1f);
            // ToList snapshots the expired entries so removing from the dictionary inside the loop
            // is allowed; an entry due at 100 recovers at the first check after that, up to a
            // second late.
            foreach (var recover in timers.Where(timer => Time.time > timer.Value).ToList())
            {
                recover.Key.Recover();
                timers.Remove(recover.Key);
            }
        }
    }

    public void OnDestroy()
    {
        // The coroutine loop exits after its current one-second wait.
        running = false;
        trees.Clear();
        destructions.Clear();
        timers.Clear();
        onDestruction = null;
    }

    public void FallTree(int index, Vector3 direction)
    {
        // Skipping objects already in timers prevents a repeat fall and a duplicate key, which
        // Dictionary.Add would throw on.
        foreach (var tree in trees.Where(tree => tree.index == index).Where(tree => !timers.ContainsKey(tree)))
        {
            tree.Fall(direction);
            timers.Add(tree, Time.time + 60);
        }
    }

    public void DestructObject(int index)
    {
        foreach (var destruction in destructions.Where(destruction => destruction.index == index).Where(destruction => !timers.ContainsKey(destruction)))
        {
            destruction.Destruct();
            timers.Add(destruction, Time.time + 60f);
        }
    }

    public void OnFall(SimpleTree tree, Vector3 direction)
    {
        if (onDestruction != null)
        {
            onDestruction(DestructionKind.Tree, tree.index, direction);
        }
    }

    public void OnDestruct(SimpleDestruction destruction)
    {
        if (onDestruction != null)
        {
            onDestruction(DestructionKind.Destruction, destruction.index, Vector3.zero);
        }
    }

    public void Reset()
    {
        // Clearing timers first stops pending recoveries from firing again after this manual
        // recovery.
        timers.Clear();
        foreach (var tree in trees)
        {
            tree.Recover();
        }
        foreach (var destruction in destructions)
        {
            destruction.Recover();
        }
    }
}
