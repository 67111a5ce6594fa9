/*
 * Tracks the draggable components attached to objects through MoveCommands and passes remote drag
 * events (positions, locks, unlocks) on to them. EnableDrag adds an entry per object, or reuses
 * one, and cancels any pending destruction. DisableDrag either removes the entry at once or
 * disables it and starts a timer. Update counts that timer down in unscaled time, destroys the
 * component when it expires, and drives ManualUpdate on live entries. A remote position for a uid
 * that has no draggable yet is cached per procedure and uid until ApplyCachedPosition uses it. An
 * unlock from an actor who does not own the drag is counted, and a later LockObject or
 * DecrementCacheUnlock from that actor uses up the count instead of locking.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;



namespace Dalvatro
{
    public class DragManager : SingleAccessPoint<DragManager>
    {
        public bool allowsMultiplay = false;
        /// <summary>
        /// Marks a destroyTimer with no destruction pending; Update compares against it exactly, so
        /// an active entry must hold this exact value and not some other negative number.
        /// </summary>
        const float DONT_DESTROY = -1f;
        /// <summary>
        /// Longer grace period, used by DisableDrag when allowsMultiplay is set.
        /// </summary>
        const float DESTROY_DELAY_TIME_MULTIPLAY = 2f;
        const float DESTROY_DELAY_TIME = 0.5f;

        protected class AvailableDraggable
        {
            public ObjectID objectID;
            public DraggableObject draggable;

            /// <summary>
            /// Seconds left before the component is destroyed, or DONT_DESTROY while the entry is
            /// active.
            /// </summary>
            public float destroyTimer = DONT_DESTROY;
        }
        protected List<AvailableDraggable> availableDraggables = new List<AvailableDraggable>();




        [Header("Blink")]
        public bool blinkEnabled = false;
        [ConditionalHide("blinkEnabled", true)]
        public float minAlpha = 0f;
        [Space]
        public Color draggableColor = HighlightCommand.DEFAULT_HIGHLIGHT_COLOR;
        public bool draggableBlinks = true;
        [Space]
        public Color draggingColor = new Color(1f, 1f, 0f, 0.72f);
        [Space]
        public Color otherUserDraggingColor = new Color(1f, 0f, 0f, 0.72f);
        public bool draggingBlinks = false;
        public bool otherUserBlinks = false;
        [ConditionalHide("blinkEnabled", true)]
        public float maxAlpha = 0.72f;
        [ConditionalHide("blinkEnabled", true)]
        public float blinkPeriod = 2f;



        /// <summary>
        /// Pushes the inspector blink settings into ColorOverlayManager once at startup; this class
        /// does not pass on later changes.
        /// </summary>
        void Start()
        {
            // init class with blink values
            LazyCreateSingleton<ColorOverlayManager>.instance.minAlpha = minAlpha;
            LazyCreateSingleton<ColorOverlayManager>.instance.maxAlpha = maxAlpha;
            LazyCreateSingleton<ColorOverlayManager>.instance.blinkPeriod = blinkPeriod;
            LazyCreateSingleton<ColorOverlayManager>.instance.EnableBlink(blinkEnabled);
        }




        // ------------------- CRUD functions -------------

        public virtual DraggableObject GetDraggable(int uid, string procedureID = null)
        {
            // procedureID plays no part in the match: it returns the first entry whose draggable
            // has a move command with this uid, or null.
            var draggable = availableDraggables.FirstOrDefault( x => x.draggable.moveCommand != null &&x.draggable.moveCommand.uid == uid);

            return draggable?.draggable;
        }



        public void EnableDrag(MoveCommand command)
        {
            if (command?.objectID?.gameObject == null)
            {
                Debug.LogError("EnableDrag called with a null object");
                return;
            }

            // Entries are matched by object through IsSameObjectAs, so a second EnableDrag on the
            // same object reuses its component and only initialises it again.
            var draggableInfo = availableDraggables.FirstOrDefault(x => x.objectID.IsSameObjectAs(command.objectID, false));
            if (draggableInfo == null)
            {
                draggableInfo = new AvailableDraggable();
                draggableInfo.objectID = command.objectID;
                draggableInfo.draggable = command.objectSystem.AddDraggable(command.objectID.gameObject);
                availableDraggables.Add(draggableInfo);
            }

            // Resetting the timer cancels a delayed destruction set by a non-immediate
            // DisableDrag; for example, disabling and then enabling again within 0.5 s keeps the
            // same component.
            draggableInfo.destroyTimer = DONT_DESTROY;
            draggableInfo.draggable.enabled = true;
            draggableInfo.draggable.InitDrag(command);
        }


        public void DisableDrag(ObjectID objectID, bool immediate)
        {
            if (objectID?.gameObject == null)
            {
                Debug.LogError("DisableDrag called with a null object");
                return;
            }

            var draggableInfo = availableDraggables.FirstOrDefault(x => x.objectID.IsSameObjectAs(objectID, false));
            if (draggableInfo == null)
            {
                Debug.LogWarning("DisableDrag called for a not existing DragInfo");
                return;
            }

            // StopDrag gets the inverse of immediate.
            draggableInfo.draggable.StopDrag(!immediate);

            if (immediate)
            {
                availableDraggables.Remove(draggableInfo);
                Destroy(draggableInfo.draggable);
            }
            else
            {
                // The component stays in the list, disabled, until Update destroys it after 2 s
                // with allowsMultiplay or 0.5 s without.
                draggableInfo.draggable.enabled = false;
                draggableInfo.destroyTimer = allowsMultiplay ? DESTROY_DELAY_TIME_MULTIPLAY : DESTROY_DELAY_TIME;
            }
        }





        void Update()
        {
            // Removals are collected first, because removing from the list inside the foreach
            // would throw.
            var itemsToRemove = new List<AvailableDraggable>();
            foreach (var draggableInfo in availableDraggables)
            {
                // Entries waiting for destruction get no ManualUpdate.
                if (draggableInfo.draggable != null && draggableInfo.destroyTimer == DONT_DESTROY)
                {
                    draggableInfo.draggable.ManualUpdate();
                }

                if (draggableInfo.destroyTimer != DONT_DESTROY)
                {
                    // Example: a timer of 0.5 with 0.2 s frames goes 0.3, 0.1, -0.1, so the entry
                    // is removed on the third frame; unscaled time keeps counting even when
                    // Time.timeScale is zero.
                    if ((draggableInfo.destroyTimer -= Time.unscaledDeltaTime) <= 0)
                        itemsToRemove.Add(draggableInfo);
                }
            }

            foreach (var toBeRemoved in itemsToRemove)
            {
                availableDraggables.Remove(toBeRemoved);
                Destroy(toBeRemoved.draggable);
            }
        }


        public void StopAllDrag()
        {
            foreach (var draggableInfo in availableDraggables)
            {
                draggableInfo.draggable.InterruptDrag();
            }
        }

        /// <summary>
        /// Destroys the components and drops every entry, including those still waiting on a timer.
        /// </summary>
        public void DestroyAllDraggables()
        {
            foreach (var draggableInfo in availableDraggables)
            {
                Destroy(draggableInfo.draggable);
            }
            availableDraggables.Clear();
        }

        void OnDestroy()
        {
            DestroyAllDraggables();
        }



        /// <summary>
        /// Clears cached positions and lock counts for one procedure only, but destroys every
        /// draggable whatever its procedure.
        /// </summary>
        public void ResetCachedData(string procedureId)
        {
            allCachedPos.RemoveAll(x => x.procedureID == procedureId);
            allCachedLocks.RemoveAll(x => x.procedureID == procedureId);

            foreach (var d in availableDraggables)
            {
                Destroy(d.draggable);
            }
            availableDraggables.Clear();
        }
        // ----------------------------

        private List<CachedLock> allCachedLocks = new List<CachedLock>();
        private List<CachedPos> allCachedPos = new List<CachedPos>();

        /// <summary>
        /// Counts unlocks received for a (procedure, uid, actor) while that actor did not own the
        /// drag; each later lock from the same actor uses up one count instead of locking.
        /// </summary>
        private class CachedLock
        {
            public string procedureID { get; private set; }
            public int uid { get; private set; }
            public int actorNum { get; private set; }
            public int count;

            public CachedLock(string procedureID, int uid, int actorNum, int count)
            {
                this.procedureID = procedureID;
                this.uid = uid;
                this.actorNum = actorNum;
                this.count = count;
            }
        }

        /// <summary>
        /// Last parametric position t received for a (procedure, uid) that had no draggable at the
        /// time.
        /// </summary>
        private class CachedPos
        {
            public string procedureID { get; private set; }
            public int uid { get; private set; }
            public float t { get; private set; }
            public CachedPos(string procedureID, int uid, float t)
            {
                this.procedureID = procedureID;
                this.uid = uid;
                this.t = t;
            }
        }



        public void UpdatePositionFromRemote(string procedureID, int uid, float t)
        {
            // GetDraggable finds the draggable by uid alone; the procedureID passed here does not
            // narrow the search.
            var draggable = GetDraggable(uid, procedureID);
            if (draggable != null)
            {
                draggable.ApplyParametricPosition(t);
            }
            else
            {
                SetCachedPosition(procedureID, uid, t);
            }
        }

        public void UnlockFromRemote(string procedureID, int uid, float t, bool applyUpdate, int actorNum)
        {
            var draggable = GetDraggable(uid, procedureID);
            if (draggable != null)
            {
                // The unlock is applied only when the sender owns the drag; with no owner or a
                // different owner it is remembered, so the matching later lock from that actor
                // cancels out.
                if (draggable.ownerDragging == actorNum)
                {
                    draggable.UnlockObject(t, applyUpdate);
                }
                else if (draggable.ownerDragging == DraggableObject.NO_OWNER)
                {                    
                    IncrementCacheUnlock(procedureID, uid, actorNum);                   
                }
                else
                {
                    Debug.LogWarning(string.Format("UnlockFromRemote refused, mismatching owner dragging={0} actor={1}", draggable.ownerDragging, actorNum));
                    IncrementCacheUnlock(procedureID, uid, actorNum);
                }
            }
            else
            {
                Debug.LogWarning(string.Format("UnlockFromRemote draggable not found {0} t={1}", uid, t));
            }


            // With applyUpdate, t is cached even when the unlock was applied, so a draggable
            // created later for this uid can start at t.
            if (applyUpdate)
            {
                SetCachedPosition(procedureID, uid, t);
            }
        }


        private void IncrementCacheUnlock(string procedureID, int uid, int actorNum)
        {
            // Example: two unlocks from actor 3 before any lock leave a count of 2; the next two
            // LockObject calls from actor 3 bring it to 1, then 0, which removes the entry, and
            // neither call locks the draggable.
            var cache = allCachedLocks.FirstOrDefault(x => x.procedureID == procedureID && x.uid == uid && x.actorNum == actorNum);
            
            if (cache == null)
            {
                allCachedLocks.Add(new CachedLock(procedureID, uid, actorNum, 1));
            }
            else
                cache.count++;
        }

        public void DecrementCacheUnlock(string procedureID, int uid, int actorNum)
        {
            var cache = allCachedLocks.FirstOrDefault(x => x.procedureID == procedureID && x.uid == uid && x.actorNum == actorNum);
            if (cache != null)
            {
                // Entries are removed once the count reaches zero; a call with no matching entry
                // does nothing.
                if (--cache.count <= 0)
                {
                    allCachedLocks.Remove(cache);
                }
            }
        }


        public void LockObject(string procedureID, int uid, int actorNum)
        {
            var cache = allCachedLocks.FirstOrDefault(x => x.procedureID == procedureID && x.uid == uid && x.actorNum == actorNum);
            if (cache != null)
            {
                // Uses up one pending unlock instead of locking the draggable.
                if (--cache.count <= 0)
                {
                    allCachedLocks.Remove(cache);
                }
            }
            else
            {
                var draggable = GetDraggable(uid, procedureID);
                if (draggable != null)
                {
                    draggable.SmartLockObject(actorNum);
                }
                else
                {
                    Debug.LogWarning("draggable not found " + uid);
                }
            }
        }

        public void UnlockAllAtEnd(string procedureID)
        {
            // Each draggable of the procedure is unlocked at its current moveCommand.lerpValue
            // with applyUpdate set.
            var draggables = availableDraggables.Where(x => x.draggable.GetProcedureID() == procedureID);
            foreach (var d in draggables)
            {
                d.draggable.UnlockObject( d.draggable.moveCommand.lerpValue, true);
            }
        }

        public void SetCachedPosition(string procedureID, int uid, float t)
        {
            var cached = new CachedPos(procedureID, uid, t);
            // Keeps at most one cached position per procedure and uid; the newest one replaces the
            // old.
            allCachedPos.RemoveAll(x => x.procedureID == procedureID && x.uid == uid);
            allCachedPos.Add(cached);
        }

        public void ApplyCachedPosition(DraggableObject draggable)
        {
            if (draggable?.moveCommand == null)
            {
                return;
            }

            // The cached procedure id is matched against moveCommand.animation.name, and the entry
            // is removed when applied, so it is used only once.
            var cause = allCachedPos.FirstOrDefault(x => x.procedureID == draggable.moveCommand.animation.name && x.uid == draggable.moveCommand.uid);
            if (cause != null)
            {
                allCachedPos.Remove(cause);
                draggable.ApplyParametricPosition(cause.t);
            }
        }



        /// <summary>
        /// Releases drags owned by the given actor, calling UnlockObject with t of 0 and
        /// applyUpdate false.
        /// </summary>
        public void FreeLockedDraggables(int actorNum)
        {
            foreach(var draggable in availableDraggables)
            {
                if (draggable.draggable.ownerDragging == actorNum)
                    draggable.draggable.UnlockObject(0, false);
            }
        }
    }
}
