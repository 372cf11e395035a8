using System;

namespace Dash.Forms
{
    /// <summary>
    ///  Class for FileOperation.
    /// </summary>
    public class FileOperation
    {
        // Private fields.
        private readonly string fileName;
        private readonly bool success;
        /// <summary>
        /// Inside this class the name Type means the nested enum, not System.Type, so code here
        /// that needs reflection types must write System.Type.
        /// </summary>
        private readonly Type operation;

        /// <summary>
        ///  Type enumeration.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Unknown state.
            /// </summary>
            Unknown = 0,
            
            /// <summary>
            /// Write operation on file.
            /// </summary>
            Write = 1,

            /// <summary>
            /// Delete operation on file.
            /// </summary>
            Delete = 2
        }

        /// <summary>
        /// Initializes a new instance of the FileOperation instance.
        /// </summary>
        public FileOperation(Type operation, string fileName) 
            : this(operation, false, fileName, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileOperation instance.
        /// </summary>
        public FileOperation(Type operation, bool success, string fileName, string filePath)
        {
            this.operation = operation;
            // The two-argument constructor always passes false here and an empty FilePath, so such
            // an instance reports failure until built with the full constructor.
            this.success = success;
            this.fileName = fileName;
            // FilePath has no setter, so the instance cannot change after construction.
            this.FilePath = filePath;
        }

        /// <summary>
        /// Gets the succes value.
        /// </summary>
        public bool Success
        {
            get { return this.success; }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Gets the type of the assigned operation.
        /// </summary>
        public Type Operation
        {
            get { return this.operation; }
        }
    }
}
