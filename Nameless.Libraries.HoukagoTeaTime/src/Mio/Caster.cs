/*
 * Converts AutoCAD entities and database objects, given directly or by ObjectId, to a requested
 * subtype and turns cast failures into RomioException. The ObjectId overloads first fetch the
 * object through Summoner and then cast; in the throwing variants a failed cast is wrapped in a
 * RomioException, caught by the surrounding handler, echoed to the active document's editor
 * together with its inner message, and wrapped once more before it leaves. The Try variants return
 * false with a null result when the cast fails, and report and rethrow only when a RomioException
 * is raised while fetching the object.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Mio {
    public class Caster {
        
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";

        private const string ClassName = "Caster";

        private const string Version = "1.0.0";

        /// <summary>
        /// Builds a new NamelessDefinition on every read rather than keeping one instance.
        /// </summary>
        public static NamelessDefinition ClassDefinition {
            get { 
            return new NamelessDefinition(Namespace, ClassName, Version); 
            }
        }

        /// <summary>
        /// Plain cast with no editor output: a failed cast surfaces as a RomioException whose
        /// InnerException is the cast error, and a null ent casts to null without error.
        /// </summary>
        public static T Cast<T> (Autodesk.AutoCAD.DatabaseServices.Entity ent) where T : Autodesk.AutoCAD.DatabaseServices.Entity {
            try {
                return (T)ent;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception exc){
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
            catch (Exception exc) {
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }

        public static T Cast<T> (ObjectId objId) where T : Autodesk.AutoCAD.DatabaseServices.Entity {
            Entity ent;
            try {
                ent = Summoner.Entity(objId);
                try
                {
                    return (T)ent;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
                catch (Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
            }
            catch (RomioException exc) {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\n{0}\nDetalles:\n{1}", exc.Message, exc.InnerException.Message);
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }
      
        public static T CastDBObject<T> (ObjectId objId) where T : DBObject {
            DBObject dbObject;
            try {
                dbObject = Summoner.Object(objId);
                try
                {
                    return (T)dbObject;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
                catch (Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
            }
            catch (RomioException exc) {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\n{0}\nDetalles:\n{1}", exc.Message, exc.InnerException.Message);
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }

        /// <summary>
        /// There is no lookup step, so the outer handler only sees the RomioException thrown by the
        /// inner catch; the editor report and double wrapping are the same as in the ObjectId
        /// overload.
        /// </summary>
        public static T CastDBObject<T> (DBObject dbObject) where T : DBObject {
            try {
                try
                {
                    return (T)dbObject;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
                catch (Exception exc) {
                    throw new RomioException(Errors.CanNotCastAnEntity, exc);
                }
            }
            catch (RomioException exc) {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\n{0}\nDetalles:\n{1}", exc.Message, exc.InnerException.Message);
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }

        public static bool TryCastDBObject<T> (ObjectId objId, out T obj) where T : DBObject {
            DBObject dbObject;
            try {
                dbObject = Summoner.Object(objId);
                try {
                    obj = (T)dbObject;
                    return true;
                } catch (Exception) {
                    obj = null;
                    return false;
                }
            }
            catch (RomioException exc) {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\n{0}\nDetalles:\n{1}", exc.Message, exc.InnerException.Message);
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }

        /// <summary>
        /// Entity counterpart of TryCastDBObject, fetching through Summoner.Entity; for example,
        /// asking for a Line using the id of a Circle gives false with obj null, not an exception.
        /// </summary>
        public static bool TryCast<T> (ObjectId objId, out T obj) where T : Entity {
            Entity ent;
            try {
                ent = Summoner.Entity(objId);
                try
                {
                    obj = (T) ent;
                    return true;
                } 
                catch (Exception) {
                    obj = null;
                    return false;
                }
            }
            catch (RomioException exc) {
                var ed = Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\n{0}\nDetalles:\n{1}", exc.Message, exc.InnerException.Message);
                throw new RomioException(Errors.CanNotCastAnEntity, exc);
            }
        }

    }
}
