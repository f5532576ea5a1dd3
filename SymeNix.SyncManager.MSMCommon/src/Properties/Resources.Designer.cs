namespace SymeNix.SyncManager.MSMCommon.Properties
{
    using System;

    /// <summary>
    /// Strongly typed access to the strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() { }

        /// <summary>
        /// The ResourceManager of this assembly's Resources.resx, created on first use.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("SymeNix.SyncManager.MSMCommon.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// No connection has been set.
        /// </summary>
        internal static string DABASE0000
        {
            get { return ResourceManager.GetString("DABASE0000", Culture); }
        }

        /// <summary>
        /// No command has been set.
        /// </summary>
        internal static string DABASE0001
        {
            get { return ResourceManager.GetString("DABASE0001", Culture); }
        }

        /// <summary>
        /// Resetting the identity of table {0} failed.
        /// </summary>
        internal static string DABASE0003
        {
            get { return ResourceManager.GetString("DABASE0003", Culture); }
        }

        /// <summary>
        /// Command {0} failed.
        /// </summary>
        internal static string DABASE0006
        {
            get { return ResourceManager.GetString("DABASE0006", Culture); }
        }
    }
}
