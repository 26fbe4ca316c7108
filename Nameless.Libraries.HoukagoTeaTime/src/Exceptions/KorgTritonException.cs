/*
 * Exception type that records, next to its message and optional inner exception, a
 * NamelessDefinition naming KorgTritonException and optionally one naming the class the error came
 * from. Each constructor rebuilds the self-description from the same constants; the error-class
 * record is filled only by the three overloads that take errorClassDef, and is otherwise left
 * null.
 */
using System;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Exceptions {

    public class KorgTritonException : Exception {

        #region Private class constants

        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Exceptions";
        private const string ClassName = "KorgTritonException";
        private const string Version = "2.0.0";

        #endregion

        #region Private fields

        private NamelessDefinition _classDefinition;

        public NamelessDefinition errorClassDefinition;

        #endregion

        #region Class implementation

        /// <summary>
        /// Read-only view of the self-description; it always reports this type's namespace, class
        /// name and version, whatever the caller passed in.
        /// </summary>
        public NamelessDefinition ClassDefinition { get { return _classDefinition; } }

        public KorgTritonException (string msg) : base(msg) {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
        }

        public KorgTritonException (string msg, Exception exc) : base (msg, exc) {
        _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
        }

        /// <summary>
        /// Accepts an AutoCAD runtime exception as cause; base stores it as InnerException just as
        /// the general Exception overload does.
        /// </summary>
        public KorgTritonException (string msg, Autodesk.AutoCAD.Runtime.Exception exc) : base(msg, exc) {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
        }

        public KorgTritonException(string msg, NamelessDefinition errorClassDef) : base(msg) {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            errorClassDefinition = errorClassDef;
        }

        public KorgTritonException(string msg, Exception exc, NamelessDefinition errorClassDef) : base(msg, exc) {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            errorClassDefinition = errorClassDef;
        }

        /// <summary>
        /// Most complete overload: message, AutoCAD cause and the description of the failing class
        /// are all kept.
        /// </summary>
        public KorgTritonException(string msg, Autodesk.AutoCAD.Runtime.Exception exc, NamelessDefinition errorClassDef) : base(msg, exc) {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            errorClassDefinition = errorClassDef;
        }

        #endregion


    }
}
