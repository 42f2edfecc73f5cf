namespace SecurOSPlugin
{
    public class Links2
    {
        public string _self { get; set; }
        public string persons { get; set; }
    }
}
