using System.Threading;

namespace SoldeLor.Cancellation
{
    public interface ICancellable
    {
        CancellationState Status { get; }

        void Cancel(CancellationInfo info);
    }

    /// <summary>
    /// Cancellable whose cancellation also cancels a token handed to its workers.
    /// </summary>
    public interface ICancellableByToken : ICancellable, IIdentifiable
    {
        CancellationToken GetToken();
    }

    /// <summary>
    /// Something that works under a token set from outside and checks it between steps.
    /// </summary>
    public interface ITokenCancelled
    {
        bool IsCancelled { get; }

        void SetToken(CancellationToken token);

        void ThrowWhenCancelled();
    }

    /// <summary>
    /// Cancellable whose Cancel returns only when the cancellation was confirmed.
    /// </summary>
    public interface ICriticalCancelation : ICancellable
    {
    }
}
