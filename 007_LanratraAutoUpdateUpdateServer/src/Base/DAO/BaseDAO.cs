/*
 * Hands data-object storage to a serializer. DataObject, Read and Write pass straight through, so
 * the serializer holds all state and Dispose releases nothing.
 */
using Lanratra.AutoUpdate.Base.Serializer;

namespace Lanratra.AutoUpdate.Base.DAO
{
    public class BaseDAO<T> : IDAO<T> where T : class, new()
    {
        public BaseDAO(BaseSerializer<T> serializer)
        {
            Serializer = serializer;
        }

        protected BaseSerializer<T> Serializer { get; }

        /// <summary>
        /// Null until the first Read.
        /// </summary>
        public T DataObject
        {
            get => Serializer.DataObject;
            set => Serializer.DataObject = value;
        }

        /// <summary>
        /// Returns the serializer's result unchanged; subclasses may override to wrap it.
        /// </summary>
        public virtual bool Read() => Serializer.Read();

        public virtual bool Write() => Serializer.Write();

        public virtual void Dispose()
        {
        }
    }
}
