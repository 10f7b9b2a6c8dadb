/*
 * Defines sync actions tied to a handler and the dependency roles they can take. Actions that run
 * before their parent raise completed, and after-children actions take children through LinkChild.
 * Their OnChildCompleted has the same signature as the CompleteAction delegate. After-children
 * actions also count depending paths and are told when the parent completes. Move-dependent
 * actions add move locks per path and react to moved actions, which raise Moved. LinkToParent and
 * Linked tie an action to a directory action.
 */
namespace SoldeLor.Syncing
{
    public interface ISyncHandleAction : IIdentifiable
    {
        ISyncHandler Handler { get; }
        bool Linked { get; set; }

        void Execute();
        void Execute(ISyncHandleAction callingAction);
        void LinkToParent(IDirectorySyncHandleAction action);
    }

    public interface ISyncHandleActionBeforeParent : ISyncHandleAction, IIdentifiable
    {
        event CompleteAction completed;

        void AddToChildActions(ISyncHandleActionBeforeParent action);
    }

    public delegate void CompleteAction(ISyncHandleActionBeforeParent action, bool succeed);

    public interface ISyncHandleActionMoved : ISyncHandleAction, IIdentifiable
    {
        event MovedAction Moved;
    }

    public delegate void MovedAction(ISyncHandleAction action, bool succeed);

    public interface ISyncHandleActionDependsOnMove : ISyncHandleAction, IIdentifiable
    {
        void AddMoveLocks(string path);

        void OnMoved(ISyncHandleActionMoved path);

        void LinkAsMove(ISyncHandleActionBeforeParent action);
    }

    public interface ISyncHandleActionAfterChildren : ISyncHandleAction, IIdentifiable
    {
        int DependingPathCount { get; }
        void ParentCompleted(ISyncHandleAction action);

        void AddDependingPath(string path);

        void OnChildCompleted(ISyncHandleActionBeforeParent action, bool succeed);

        void LinkChild(ISyncHandleActionBeforeParent action);
    }

    public delegate void CreatedAction(ISyncHandleAction action, bool succeed);

}
