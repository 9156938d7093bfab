using System;

namespace Torritix.Toad.Interface
{
    /// <summary>
    /// A named operation on a document, such as "Save" with the file name as argument.
    /// </summary>
    public class DocumentActionArgs : EventArgs
    {
        public DocumentActionArgs(string operation) : this(operation, null) { }

        public DocumentActionArgs(string operation, object argument)
        {
            Operation = operation;
            Argument = argument;
        }

        public string Operation { get; private set; }
        public object Argument { get; private set; }
    }

    /// <summary>
    /// Asks whether a named operation is available; handlers set Available.
    /// </summary>
    public class DocumentActionQueryArgs : DocumentActionArgs
    {
        public DocumentActionQueryArgs(string operation, object argument) : base(operation, argument) { }

        public bool Available { get; set; }
    }
}
