namespace Eureka.Lib.Memory
{
    /// <summary>
    /// Enumerates the different kinds of javascript memory chunks. 
    /// </summary>
    public enum JavaScriptMemoryChunkType
    {
        /// <summary>
        /// Represents a javascript memory chunk containing an HTMLElement script object.
        /// </summary>
        HTMLElement,
        /// <summary>
        /// Represents a javascript memory chunk containing an ActiveX instance. (When running inside a browser)
        /// </summary>
        ActiveXObject
    }

}
