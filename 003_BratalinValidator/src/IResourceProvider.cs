namespace Bratalin.Validator
{
    #region Using Directives

    using System.Collections.Generic;

    using Execution;

    using Parser;

    #endregion

    /// <summary>
    /// Source for lists, maps, scripts and the transport used by the engine.
    /// </summary>
    public interface IResourceProvider
    {
        #region Public Methods and Operators

        string[] LoadList(string name);

        IEnumerable<FormToScriptMap> LoadMap(string name);

        /// <summary>
        /// The provider is passed in separately, so compiled scripts can load through a different
        /// provider than this one.
        /// </summary>
        ExecutionPlan LoadCompiledScript(IDebugger debugger, OutputBase output, IResourceProvider resourceProvider, TransportProvider transportProvider, string name);

        /// <summary>
        ///     This is used by a file for the includes.  It should usually return the complete file.
        /// </summary>
        TokenizerBase LoadScript(OutputBase output, string name);

        TransportProvider LoadTransport();

        #endregion
    }
}
