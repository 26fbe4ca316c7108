using Nameless.Libraries.Yggdrasil.Lilith;
using System;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// Excepción de Cuervo.
    /// </summary>
    public class DarknessIllusionException : Exception
    {
        private const string Namespace = "Nameless.Libraries.Morrigan";
        private const string ClassName = "DarknessIllusionException";
        private const string Version = "1.0.0";
        private NamelessDefinition _classDefinition;

        /// <summary>
        /// Nameless.Libraries.Yggdrasil's class definition.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get
            {
                return _classDefinition;
            }
        }

        /// <summary>
        /// Constructor de la excepción.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="exc"></param>
        public DarknessIllusionException(string msg , Exception exc) : base(msg , exc)
        {
            // Both constructors build the definition record so ClassDefinition is never null on an
            // instance of this exception.
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
        }

        /// <summary>
        /// Constructor de la excepción.
        /// </summary>
        /// <param name="msg"></param>
        public DarknessIllusionException(string msg) : base(msg)
        {
            // No method name is set on this record, unlike the other classes.
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
        }
    }
}
