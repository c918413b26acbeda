namespace Zentevik.Platform
{
    /// <summary>
    /// Container with data for Desktop Shortcut
    /// </summary>
    public class DesktopShortcut
    {
        /// <summary>
        /// Each field starts as empty, not null.
        /// </summary>
        private string _name = string.Empty;
        private string _command = string.Empty;
        private string _commandArguments = string.Empty;
        private string _description = string.Empty;

        /// <summary>
        /// Name of Shortcut
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The command path that the shortcut will launch
        /// </summary>
        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        /// <summary>
        /// The command line arguments that will be accepted by the command
        /// </summary>
        public string CommandArguments
        {
            get { return _commandArguments; }
            set { _commandArguments = value; }
        }

        /// <summary>
        /// Description of Shortcut
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    };
}
