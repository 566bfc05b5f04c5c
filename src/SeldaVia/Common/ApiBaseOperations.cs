namespace SeldaVia.Common
{
    /// <summary>
    /// The operation every entity controller offers.
    /// </summary>
    public interface ApiBaseOperations<T>
    {
        T CreateOrUpdate(T entity);
    }
}
