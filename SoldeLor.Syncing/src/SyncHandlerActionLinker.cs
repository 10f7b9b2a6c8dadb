/*
 * Reduces a flat list of sync actions to the ones to start first, linking the rest under the
 * actions they depend on. Actions are grouped by path depth. Create actions are tied to an action
 * on their parent path, and delete or revert directory actions are tied to the before-parent
 * actions on their direct children. Each pass returns only unlinked actions; the next pass works
 * on that result but looks up partners in the depth map built from the full input.
 */
using SoldeLor.Event;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.Syncing
{
    public static class SyncHandlerActionLinker
    {
        public static List<ISyncHandleAction> LinkActions(List<ISyncHandleAction> actions)
        {           
            // Built once from the input. Paths must be unique at each depth, because a repeated
            // path makes Dictionary.Add throw ArgumentException.
            Dictionary<int, Dictionary<string,ISyncHandleAction>> hierarchies = GetHierarchyLists(actions);
            return LinkDeleteDirectoryActions(LinkMovedFileActions(LinkNewDirectoryAndNewFileActions(actions, hierarchies), hierarchies), hierarchies);
        }
        
        public static  List<ISyncHandleAction> LinkNewDirectoryAndNewFileActions(List<ISyncHandleAction> actions, Dictionary<int, Dictionary<string, ISyncHandleAction>> hierarchies)
        {
            foreach (ISyncHandleAction action in actions)
            {
                if(action is CreateDirectorySyncHandleAction || action is CreateFileSyncHandleAction)
                {
                    IDirectorySyncHandleAction crDirAction = action as IDirectorySyncHandleAction;
                    int level = GetHierarchyLevel(action);
                    // The parent lookup searches one level up for an action whose path exactly
                    // equals the event's Parent value. Whatever type that action has, it takes the
                    // create action as its child and the create action leaves the returned list.
                    if (hierarchies.ContainsKey(level-1))
                    {
                        if(hierarchies[level-1].TryGetValue(crDirAction.Handler.CompareEvent.Event.Parent, out ISyncHandleAction parentAction))
                        {
                            parentAction.LinkToParent(crDirAction);
                        }                 
                    }
                }
            }
            return actions.Where(action => { return action.Linked == false; }).ToList();
        }

        public static List<ISyncHandleAction> LinkMovedFileActions(List<ISyncHandleAction> actions, Dictionary<int, Dictionary<string, ISyncHandleAction>> hierarchies)
        {
            // Returns the list as given and links nothing.
            return actions;
        }

        public static List<ISyncHandleAction> LinkDeleteDirectoryActions(List<ISyncHandleAction> actions, Dictionary<int, Dictionary<string, ISyncHandleAction>> hierarchies)
        {
            foreach (ISyncHandleAction action in actions)
            {
                if (action is ISyncHandleActionAfterChildren)
                {
                    ISyncHandleActionAfterChildren delDirAction = action as ISyncHandleActionAfterChildren;
                    int level = GetHierarchyLevel(action);
                    if(hierarchies.ContainsKey(level + 1))
                    {
                         // Only direct children count: actions one level deeper whose Parent
                         // equals this directory's Path and that implement
                         // ISyncHandleActionBeforeParent.
                         hierarchies[level + 1].Values.Where(childAction => childAction.Handler.CompareEvent.Event.Parent == delDirAction.Handler.CompareEvent.Event.Path 
                         && (childAction is ISyncHandleActionBeforeParent)).Select(childAction => childAction as ISyncHandleActionBeforeParent).ToList().ForEach(child => {
                            delDirAction.LinkChild(child);

                        });
                        
                    }                
                }           
            }
            return actions.Where(action => { return action.Linked == false; }).ToList();
        }

        private static Dictionary<int, Dictionary<string,ISyncHandleAction>> GetHierarchyLists(List<ISyncHandleAction> actions)
        {
            Dictionary<int, Dictionary<string, ISyncHandleAction>> hierarchies = new Dictionary<int, Dictionary<string, ISyncHandleAction>>();
            foreach (ISyncHandleAction action in actions)
            {
                int hierarchyLevel = GetHierarchyLevel(action);
                if (hierarchies.ContainsKey(hierarchyLevel) == false)
                {
                    hierarchies.Add(hierarchyLevel, new Dictionary<string, ISyncHandleAction>());
                    hierarchies[hierarchyLevel].Add(action.Handler.CompareEvent.Event.Path, action);
                }
                else
                {
                    hierarchies[hierarchyLevel].Add(action.Handler.CompareEvent.Event.Path, action);
                }              
            }
            return hierarchies;
        }

        private static int GetHierarchyLevel(ISyncHandleAction action)
        {
            // Depth is the number of separators of either kind, minus one trailing separator.
            // "a/b/c" and "a/b/c/" both give 2, "a\b" gives 1, and a path with no separator gives
            // 0.
            int hierarchyLevel = action.Handler.CompareEvent.Event.Path.Count(x => x == '\\' || x == '/');
            if (hierarchyLevel > 0)
            {
                if (action.Handler.CompareEvent.Event.Path.EndsWith(@"\", StringComparison.Ordinal) || action.Handler.CompareEvent.Event.Path.EndsWith("/", StringComparison.Ordinal))
                {
                    hierarchyLevel--;
                }
            }

            return hierarchyLevel;
        }
    }
}
