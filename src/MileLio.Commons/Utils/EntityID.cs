/*
 * Typed wrapper for a long ID with an optional IDSecundario, which stays 0 when the one-argument
 * constructor is used. T is only a type tag.
 */
namespace MileLio.Commons.Utils
{
    public class EntityID<T>
    {
        public EntityID(long id)
        {
            ID = id;
        }
        public EntityID(long id, long idSecundario)
            : this(id)
        {
            IDSecundario = idSecundario;
        }
        public long ID { get; }
        public long IDSecundario { get; }
    }
}
