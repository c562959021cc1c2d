/*
 * A fixed snapshot of a lookup's state and value, published through watchables. InProgress and
 * Failed carry default(T), which is null for the interface types used here, and only Complete
 * carries a value.
 */
namespace Peldevio.Kazoo.Info
{
    public enum EQueryState
    {
        eInProgress,
        eComplete,
        eFailed
    }

    public interface IQueryResult<T>
    {
        EQueryState State { get; }
        T Result { get; }
    }

    public class QueryResult<T> : IQueryResult<T>
    {
        public QueryResult(EQueryState aState, T aResult)
        {
            State = aState;
            Result = aResult;
        }

        /// <summary>
        /// The private setters keep a result unchanged once built. A change of state is published
        /// as a new instance.
        /// </summary>
        public EQueryState State { get; private set; }
        public T Result { get; private set; }

        public static QueryResult<T> InProgress()
        {
            return new QueryResult<T>(EQueryState.eInProgress, default (T));
        }

        public static QueryResult<T> Complete(T result)
        {
            return new QueryResult<T>(EQueryState.eComplete, result);
        }

        public static QueryResult<T> Failed()
        {
            return new QueryResult<T>(EQueryState.eFailed, default (T));
        }
    }
}
