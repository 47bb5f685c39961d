namespace DRATEVEX.BaseMeter.View
{
    using CommandLine;

    /// <summary>The command line options of the program.</summary>
    public class CommandLineArguments
    {
        /// <summary>Gets or sets whether the production parameters are shown.</summary>
        [Option('p', "production", HelpText = "Shows the production parameters of the meters.")]
        public bool ProductionMode { get; set; }
    }
}
