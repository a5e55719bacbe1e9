namespace UI.Core.Config
{
    /// <summary>
    /// One parameter entry of a configuration file.
    /// </summary>
    public class ParameterConfiguration
    {
        public int ParameterId { get; set; }

        public string ParameterType { get; set; }

        public string Label { get; set; }

        public string SourceBindToList { get; set; }
    }
}
