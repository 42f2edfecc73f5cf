/*
 * Holds read text and a generator id; it is valid when either one is non-empty.
 */
namespace DataMan
{
    internal struct DataSent
    {
        public string text { get; set; }
        public string generatorId { get; set; }
        public bool ValidData() { return !string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(generatorId); }
    }
}
