// Stand-in for Aspose.Pdf.Optimization and Aspose.Pdf.Sanitization (paid, not served): the
// options Document.OptimizeResources takes and the exception callers catch.
using System;

namespace Aspose.Pdf.Optimization
{
    public class OptimizationOptions
    {
        public bool AllowReusePageContent { get; set; }

        public bool LinkDuplcateStreams { get; set; }

        public bool RemoveUnusedObjects { get; set; }

        public bool RemoveUnusedStreams { get; set; }
    }
}

namespace Aspose.Pdf.Sanitization
{
    public class SanitizationException : Exception
    {
    }
}
