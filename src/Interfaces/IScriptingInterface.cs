/*
 * Internal contract for passing one string from script code.
 */
using System;


namespace BrateVia.Interfaces
{
    interface IScriptingInterface
    {
        void callFromScript(String InputBlob);
    }
}
