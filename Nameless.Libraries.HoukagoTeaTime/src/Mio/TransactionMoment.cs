using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Mio
{
    /// <summary>
    /// This is class is used when performing modifications to the AutoCAD Database. Use this
    /// class instead of clearing the <c>Action</c> field on the <see cref="Autodesk.AutoCAD.DatabaseServices.Transaction"/> class.
    /// This is so that the AutoCAD database does not suffer from corruption. It also adds 
    /// exception handling so that when there is an exception with a modification, it throws an exception
    /// immediately so it can be caught and so the developer knows where the problem is.
    /// </summary>
    public class TransactionMoment<TParameter, TResult>
    {
        #region Private Constant Fields
        private const string Namespace = "Nameless.Libraries.HoukagoTeaTime.Mio";
        private const string ClassName = "TransactionMoment";
        private const string Version = "1.0.0";
        #endregion

        #region Private Readonly Fields
        private NamelessDefinition _classDefinition;
        #endregion

        #region Private Fields
        private string romioMioExcMsg;
        private ActionTransaction trAction;
        #endregion

        #region Delegates
        /// <summary>
        /// This delegate represents the portion of the method that you want to do exception handling on.
        /// </summary>
        /// <param name="tr">This is the current <see cref="Transaction"/> object that is currently being used in AutoCAD</param>
        /// <param name="trParameters">These are the parameters that are going to be used in the <c>try/catch/finally</c> exception handling clause.</param>
        /// <returns>Returns an object <typeparamref name="TResult"/> that you require to return from the method that you surround in this <c>try...catch...finally</c> clause.</returns>
        public delegate TResult ActionTransaction(Document doc, Transaction tr, params TParameter[] trParameters);
        #endregion

        #region Public Properties
        public NamelessDefinition ClassDefinition
        {
            get { return _classDefinition; }
        }
        #endregion

        #region Public Constructor
        /// <summary>
        /// This is a publicly avaialble constructor for initializing an instance of this class in order so that you can perform modifications to the AutoCAD Database.
        /// </summary>
        /// <param name="action">This is the <see cref="ActionTransaction"/> object that contains the logic that will be performed in the <c>try/catch/finally</c> clause.</param>
        /// <param name="excMsg">This is the exception text message that will be displayed if the application crashes.</param>
        public TransactionMoment(ActionTransaction action, string excMsg)
        {
            this._classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            this.ClassDefinition.SetMethodName("TransactionMoment(ActionTransaction action, string excMsg)::Void");
            this.romioMioExcMsg = excMsg;
            trAction = action;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// This method runs the code within the action delegate inside <c>try/catch/finally</c> exception handling clause.
        /// </summary>
        /// <param name="trParameters">These are the parameters that are going to be used in the <c>try/catch/finally</c> exception handling clause.</param>
        /// <returns>Returns an object <typeparamref name="TResult"/> that you require to return from the method that you surround in this <c>try...catch...finally</c> clause.</returns>
        public TResult Run(params TParameter[] trParameters)
        {
            ClassDefinition.SetMethodName("Run(params TParameter[] trParameters):TResult");
            TResult rVal = default(TResult);
            // The active document is read on every call, so the transaction always targets
            // whichever drawing is in front when Run is called, not when the instance was built.
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    // The delegate's return value is kept only if Commit follows it; any exception
                    // below discards the work by aborting.
                    rVal = trAction(doc, tr, trParameters);
                    // Commit must be the last step inside the try so that a failure anywhere in
                    // the delegate never reaches it.
                    tr.Commit();
                }
                catch (RomioException rex)
                {
                    // Abort runs before the throw so the database changes are rolled back while
                    // the transaction is still open inside the using block.
                    tr.Abort();
                    throw new RomioException(romioMioExcMsg, rex);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    tr.Abort();
                    throw new RomioException(romioMioExcMsg, ex);
                }
                catch (System.Exception ex)
                {
                    tr.Abort();
                    throw new RomioException(romioMioExcMsg, ex);
                }
            }
            // When the delegate succeeds this is its result; when it fails this line is never
            // reached.
            return rVal;
        } 
        #endregion
    }
}
