namespace Nameless.Libraries.Yggdrasil.Lilith
{
    /// <summary>
    /// The definition of a class: its namespace, name and version, and the method it is running.
    /// </summary>
    public class NamelessDefinition
    {
        private readonly string nameSpace;
        private readonly string className;
        private readonly string version;
        private string methodName;

        /// <summary>
        /// Defines a class.
        /// </summary>
        /// <param name="nameSpace">The namespace of the class.</param>
        /// <param name="className">The name of the class.</param>
        /// <param name="version">The version of the class.</param>
        public NamelessDefinition(string nameSpace, string className, string version)
        {
            this.nameSpace = nameSpace;
            this.className = className;
            this.version = version;
        }

        /// <summary>
        /// Sets the signature of the method the class is running.
        /// </summary>
        /// <param name="methodName">The method signature.</param>
        public void SetMethodName(string methodName)
        {
            this.methodName = methodName;
        }

        /// <summary>
        /// The class and the method it is running.
        /// </summary>
        public override string ToString()
        {
            return nameSpace + "." + className + " " + version + " " + methodName;
        }
    }
}
