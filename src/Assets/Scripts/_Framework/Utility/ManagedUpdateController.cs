using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Managed update controller.
/// Manages Updates, Lateupdaes,and FixedUpdates. Rather than Having them in every type of >>unity is shit<< gameobject, we collect all the 'ManagedUpdate' objects into a list and go through the list ourselves each frame (and subframe). 
/// 
/// Weep, for we shall update nevermore
/// 
/// </summary>
public class ManagedUpdateController : MonoBehaviour
{
	/// <summary>
	/// Set only by the first Awake. Later copies disable themselves and never become the instance.
	/// </summary>
	private static ManagedUpdateController _instance;

    /// <summary>
    /// Set once the live instance is disabled and never cleared here. After that, every
    /// register/unregister call is a silent no-op and Instance stops creating a controller.
    /// </summary>
    public static bool wasDestroyed = false;

	/**
		The collections of behaviors.
		
		These are the actual lists that get cycled through when unity asks for frame updates. 

		They aren't Collection<Behavior> but instead Collection<IManagedUpdate>, in order to specify exactly which type of behavior needs ot be updated (Update, LateUpdate, FixedUpdate)

		The IManagedUpdate assert that the referenced object (in this case, a base behavior) has implemented a version of the 'Update', 'LateUpdate', or 'FixedUpdate', that the ManagedUpdateController can call instead.
	*/
    List<IManagedUpdate> behaviorsWithUpdate;
    List<IManagedLateUpdate> behaviorsWithLateUpdate;
    List<IManagedFixedUpdate> behaviorsWithFixedUpdate;

	/*
	
		Update management

			Like a double-buffer on the GPU, these bools control whether we are cycling through the list of update behevaiors. For all of frame update, one must a) not alter the list (as we're going through it) and b) not remove behaviors (in case they're already been processed, and then unprocessed).

			The way we solve this is to keep track of active list cycling, and then noting stuff down on the side to keep the list up to date (and not nuke anyone's session.)

			

	*/
    private bool updateActive;
    /// <summary>
    /// True only if something was unregistered during the current pass, so the loop does the
    /// HashSet lookup only when needed.
    /// </summary>
    private bool updateListRemoved; // optimization
    private HashSet<IManagedUpdate> updateBehaviorsToAdd;
    private HashSet<IManagedUpdate> updateBehaviorsToRemove;

	// LateUpdate management

    private bool lateUpdateActive;
    private bool lateUpdateListRemoved; // optimization
    private HashSet<IManagedLateUpdate> lateUpdateBehaviorsToAdd;
    private HashSet<IManagedLateUpdate> lateUpdateBehaviorsToRemove;

	// FixedUpdate management
    private bool fixedUpdateActive;
    private bool fixedUpdateListRemoved; // optimization
    private HashSet<IManagedFixedUpdate> fixedUpdateBehaviorstoAdd;
    private HashSet<IManagedFixedUpdate> fixedUpdateBehaviorstoRemove;

	/// <summary>
	/// Created on first use. AddComponent runs Awake straight away, which sets _instance before the
	/// return below. After shutdown this returns null instead of building a new one.
	/// </summary>
	public static ManagedUpdateController Instance
	{
		get
		{
			if (_instance == null)
			{

                if (wasDestroyed == false)
                {
                    // my god, it's so hard to come into being in C#/unity.
                    GameObject managedUpdates = new GameObject();
                    managedUpdates.name = "Manged Update Controller";
                    managedUpdates.AddComponent(typeof(ManagedUpdateController));
                }
                else
                {
                    Debug.LogFormat("NO! IM A ZOMBIE!");
                }
			}
			return _instance;
		}
	}

    private void Awake()
    {
		if (_instance == null)
		{
			_instance = this;

            behaviorsWithUpdate = new List<IManagedUpdate>(128);
            behaviorsWithLateUpdate = new List<IManagedLateUpdate>(128);
            behaviorsWithFixedUpdate = new List<IManagedFixedUpdate>(128);

            updateBehaviorsToAdd = new HashSet<IManagedUpdate>();
            updateBehaviorsToRemove = new HashSet<IManagedUpdate>();

            lateUpdateBehaviorsToAdd = new HashSet<IManagedLateUpdate>();
            lateUpdateBehaviorsToRemove = new HashSet<IManagedLateUpdate>();

            fixedUpdateBehaviorstoAdd = new HashSet<IManagedFixedUpdate>();
            fixedUpdateBehaviorstoRemove = new HashSet<IManagedFixedUpdate>();

			// Survives scene loads, so registrations outlive the scene that made them.
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
            enabled = false;
		}
    }

    /// <summary>
    /// Disabling, not just destroying, the live instance drops every registration and permanently
    /// shuts down registration through wasDestroyed.
    /// </summary>
    void OnDisable()
    {
        behaviorsWithUpdate.Clear();
        updateBehaviorsToAdd.Clear();
        updateBehaviorsToRemove.Clear();

        behaviorsWithLateUpdate.Clear();
        lateUpdateBehaviorsToAdd.Clear();
        lateUpdateBehaviorsToRemove.Clear();

        behaviorsWithFixedUpdate.Clear();
        fixedUpdateBehaviorstoAdd.Clear();
        fixedUpdateBehaviorstoRemove.Clear();

        if (_instance == this)
        {
            wasDestroyed = true;
        }
    }

    private void Update()
    {
        updateActive = true;
        updateListRemoved = false;

        // The list itself never changes during the pass, because register and unregister defer to
        // the side sets while updateActive is true.
        int size = behaviorsWithUpdate.Count;

        for (int i = 0; i < size; i++)
        {
            IManagedUpdate behavior = behaviorsWithUpdate[i];
            // Skips a behaviour unregistered earlier in this pass that the loop hasn't reached
            // yet. Ones already called this pass are unaffected.
            if (updateListRemoved && updateBehaviorsToRemove.Contains(behavior))
            {
                // THERE ARE PEOPLE NOT READY TO DIE. WE CANNOT KILL THEM.
                continue;
            }
            behavior.ManagedUpdate();

        }
        updateActive = false;

        // clean up the dead.
        if (updateBehaviorsToRemove.Count > 0)
        {
            foreach (IManagedUpdate doomed in updateBehaviorsToRemove)
            {
                // List.Remove drops one occurrence. Registering the same object twice while idle
                // adds it twice, and one unregister removes only one copy.
                behaviorsWithUpdate.Remove(doomed);
            }
            updateBehaviorsToRemove.Clear();
        }

        // add the new to the living
        if (updateBehaviorsToAdd.Count > 0)
        {
            foreach (IManagedUpdate child in updateBehaviorsToAdd)
            {
                behaviorsWithUpdate.Add(child);
            }
            updateBehaviorsToAdd.Clear();
        }
    }

    /// <summary>
    /// Same deferral scheme as Update, with its own flags and sets, since FixedUpdate can run zero
    /// or several times per frame.
    /// </summary>
    private void FixedUpdate()
    {
        fixedUpdateActive = true;
        fixedUpdateListRemoved = false;

        int size = behaviorsWithFixedUpdate.Count;

        for (int i = 0; i < size; i++)
        {
            IManagedFixedUpdate behavior = behaviorsWithFixedUpdate[i];
             if (fixedUpdateListRemoved && fixedUpdateBehaviorstoRemove.Contains(behavior))
            {
                 // THERE ARE PEOPLE NOT READY TO DIE. WE CANNOT KILL THEM.
                continue;
            }
            behavior.ManagedFixedUpdate();
        }
        fixedUpdateActive = false;

        // clean up the dead.
        if (fixedUpdateBehaviorstoRemove.Count > 0)
        {
            foreach (IManagedFixedUpdate doomed in fixedUpdateBehaviorstoRemove)
            {
                behaviorsWithFixedUpdate.Remove(doomed);
            }
            fixedUpdateBehaviorstoRemove.Clear();
        }

        // add the new to the living
        if (fixedUpdateBehaviorstoAdd.Count > 0)
        {
            foreach (IManagedFixedUpdate child in fixedUpdateBehaviorstoAdd)
            {
                behaviorsWithFixedUpdate.Add(child);
            }
            fixedUpdateBehaviorstoAdd.Clear();
        }
    }

    /// <summary>
    /// Same deferral scheme as Update, with its own flags and sets.
    /// </summary>
    private void LateUpdate()
    {
        lateUpdateActive = true;
        lateUpdateListRemoved = false;

        int size = behaviorsWithLateUpdate.Count;

        for (int i = 0; i < size; i++)
        {
            IManagedLateUpdate behavior = behaviorsWithLateUpdate[i];
            if (lateUpdateListRemoved && lateUpdateBehaviorsToRemove.Contains(behavior))
            {
                continue;
            }
            behavior.ManagedLateUpdate();
        }
        lateUpdateActive = false;

        // clean up the dead.
        if (lateUpdateBehaviorsToRemove.Count > 0)
        {
            foreach (IManagedLateUpdate doomed in lateUpdateBehaviorsToRemove)
            {
                behaviorsWithLateUpdate.Remove(doomed);
            }
            lateUpdateBehaviorsToRemove.Clear();
        }

        // add the new to the living
        if (lateUpdateBehaviorsToAdd.Count > 0)
        {
            foreach (IManagedLateUpdate child in lateUpdateBehaviorsToAdd)
            {
                behaviorsWithLateUpdate.Add(child);
            }
            lateUpdateBehaviorsToAdd.Clear();
        }
    }

	// public static methods

		// register update
    public static void registerUpdate(IManagedUpdate ifc)
    {
        // After shutdown Instance is null, so returning early avoids dereferencing it.
        if (wasDestroyed)
        {
            return;
        }
        
		// if we're in the middle of iterating over the list, we save these for the end'
		if (Instance.updateActive)
        {
            // A HashSet, so registering the same object several times in one pass adds it once.
            Instance.updateBehaviorsToAdd.Add(ifc);
        }
		else
        {
			// otherwise, just add it normally.
            Instance.behaviorsWithUpdate.Add(ifc);
        }
    }

    public static void unregisterUpdate(IManagedUpdate ifc)
    {
        if (wasDestroyed)
        {
            return;
        }
		// Again like in the register section, we can't alter the list as we're looping through it
        if (Instance.updateActive)
        {
            Instance.updateListRemoved = true;
            // Cancels a register made earlier in this same pass, so it is not added back at the
            // end.
            Instance.updateBehaviorsToAdd.Remove(ifc);
            Instance.updateBehaviorsToRemove.Add(ifc);
        }
        else
        {
			// just go ahead and remove it from the list.
            Instance.behaviorsWithUpdate.Remove(ifc);
        }
    }

    // register fixed update
    public static void registerFixedUpdate(IManagedFixedUpdate ifc)
    {
        if (wasDestroyed)
        {
            return;
        }
        if (Instance.fixedUpdateActive)
        {
            Instance.fixedUpdateBehaviorstoAdd.Add(ifc);
        }
        else
        {
            Instance.behaviorsWithFixedUpdate.Add(ifc);
        }
    }

    // unregister fixed update
    public static void unregisterFixedUpdate(IManagedFixedUpdate ifc)
    {
        if (wasDestroyed)
        {
            return;
        }
        if (Instance.fixedUpdateActive)
        {
            Instance.fixedUpdateListRemoved = true;
            Instance.fixedUpdateBehaviorstoAdd.Remove(ifc);
            Instance.fixedUpdateBehaviorstoRemove.Add(ifc);
        }
        else
        {
            Instance.behaviorsWithFixedUpdate.Remove(ifc);
        }
    }


    // register late update
    public static void registerLateUpdate(IManagedLateUpdate ifc)
    {
        if (wasDestroyed)
        {
            return;
        }
        if (Instance.lateUpdateActive)
        {
            Instance.lateUpdateBehaviorsToAdd.Add(ifc);
        }
        else
        {
            Instance.behaviorsWithLateUpdate.Add(ifc);
        }
    }

    // unregister late update
    public static void unregisterLateUpdate(IManagedLateUpdate ifc)
    {
        if (wasDestroyed)
        {
            return;
        }
        if (Instance.lateUpdateActive)
        {
            Instance.lateUpdateListRemoved = true;
            Instance.lateUpdateBehaviorsToAdd.Remove(ifc);
            Instance.lateUpdateBehaviorsToRemove.Add(ifc);
        }
        else
        {
            Instance.behaviorsWithLateUpdate.Remove(ifc);
        }
    }
}


// The different managed update types, these interfaces can be implemented by base behaviors. 
// Don't need this for lightweight stuff, just heavy lifters (Controllers, etc)
public interface IManagedUpdate
{
    /// <summary>
    /// Called by ManagedUpdateController once per Update while registered, in registration order.
    /// </summary>
    void ManagedUpdate();
}

public interface IManagedFixedUpdate
{
    void ManagedFixedUpdate();
}

public interface IManagedLateUpdate
{
    void ManagedLateUpdate();
}
