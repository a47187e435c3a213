// Stand-in for the CAD host's interop kernel (ZalsaNia.Cad.Interop.Kernel), which every importer
// plug-in uses: the real one ships with the host, which is not on this machine.
using System;
using System.Collections.Generic;
using ZalsaNia.Cad.Design.DB.Documents;
using ZalsaNia.Cad.Interop.Kernel.TX.Tools;
using ZalsaNia.Kernel.G.D3.Shapes.Sew;
using ZalsaNia.Kernel.TX.Pdm;

namespace ZalsaNia.Cad.Interop.Kernel.TX
{
    /// <summary>
    /// A failure of a translator.
    /// </summary>
    public class InteropException : Exception
    {
        /// <summary>
        /// Initializes the exception with its message.
        /// </summary>
        public InteropException(string inMessage)
            : base(inMessage)
        {
        }
    }
}

namespace ZalsaNia.Cad.Interop.Kernel.TX.Resources
{
    /// <summary>
    /// The translated texts of the interop kernel. The stand-in has one language, in which each
    /// text is its own key.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Gets the text of the key.
        /// </summary>
        public static string GetString(string inKey)
        {
            return inKey;
        }
    }
}

namespace ZalsaNia.Cad.Interop.Kernel.TX.Tools
{
    /// <summary>
    /// Progress made of nested progressions: each new one splits the current step into steps of
    /// its own, and is done when all its steps are.
    /// </summary>
    public class StackedProgressDisplayer : IDisposable
    {
        private readonly Stack<int[]> progressions = new Stack<int[]>();

        /// <summary>
        /// Starts a progression of inStepCount steps inside the current step.
        /// </summary>
        public void NewProgression(int inStepCount)
        {
            progressions.Push(new[] { 0, inStepCount });
        }

        /// <summary>
        /// Ends a step of the innermost progression, and the progression with its last step.
        /// </summary>
        public void UpdateProgress()
        {
            if (progressions.Count > 0 && ++progressions.Peek()[0] >= progressions.Peek()[1])
                progressions.Pop();
        }

        /// <summary>
        /// Ends all progressions.
        /// </summary>
        public void Dispose()
        {
            progressions.Clear();
        }
    }
}

namespace ZalsaNia.Cad.Interop.Kernel.TX.Documents
{
    /// <summary>
    /// The host's progress window, titled after the file. The stand-in shows nothing.
    /// </summary>
    public class ZalsaNiaStackedProgressDisplayer : StackedProgressDisplayer
    {
        /// <summary>
        /// Initializes the progress of inTitle, over inMaximum.
        /// </summary>
        public ZalsaNiaStackedProgressDisplayer(string inTitle, int inMaximum)
        {
        }
    }
}

namespace ZalsaNia.Cad.Interop.Kernel.DB.Documents
{
    /// <summary>
    /// Makes the documents of an import.
    /// </summary>
    public static class ImporterTools
    {
        /// <summary>
        /// Makes a new part document item in the folder.
        /// </summary>
        public static IDocumentItem CreatePartDocument(INodeObject inFolder)
        {
            return ((PdmFolder)inFolder).AddDocument(new PartDocument());
        }

        /// <summary>
        /// Makes a new assembly document item in the folder.
        /// </summary>
        public static IDocumentItem CreateAssemblyDocument(INodeObject inFolder)
        {
            return ((PdmFolder)inFolder).AddDocument(new AssemblyDocument());
        }
    }
}

namespace ZalsaNia.Cad.Interop.Kernel.G.Shapes
{
    /// <summary>
    /// Tools on the modeller's results.
    /// </summary>
    public static class ParasolidTools
    {
        /// <summary>
        /// True when the sewer left no body unsewn.
        /// </summary>
        public static bool IsUnsewnBodiesNullOrEmpty(SheetsSewer inSewer)
        {
            return inSewer.UnsewnBodies == null || inSewer.UnsewnBodies.Count == 0;
        }
    }
}
