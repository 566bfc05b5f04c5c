namespace Dallerel.Models
{
    /// <summary>
    /// The ABP response envelope: { "result": ..., "success": true, "error": null, ... }.
    /// </summary>
    public class AbpResult<T>
    {
        public T Result { get; set; }
        public bool Success { get; set; }
        public object Error { get; set; }
    }
}
