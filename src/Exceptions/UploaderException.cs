/*
 * Defines the base exception that carries an uploader exit code, plus three subclasses that only
 * tag where the failure happened. Each subclass passes its exit code up to the base, which writes
 * it into serialization data after the standard exception fields.
 */
using System;
using System.Runtime.Serialization;
using EventUploader.Const;

namespace EventUploader.Exceptions
{
    [Serializable]
    public class UploaderException : Exception, ISerializable
    {
        public EExitCode ExitCode { get; set; }
        
        /// <summary>
        /// Without a message argument the exception gets a fixed default message, so only the exit
        /// code tells these failures apart.
        /// </summary>
        public UploaderException(EExitCode exitCode) : base("アップローダー例外が発生しました。")
        {
            ExitCode = exitCode;
        }

        public UploaderException(EExitCode exitCode, string message) : base(message)
        {
            ExitCode = exitCode;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ExitCode", ExitCode);
        }
    }
    
    [Serializable]
    public class CommandLineException : UploaderException
    {
        public CommandLineException(EExitCode exitCode) : base(exitCode) {}
    }

    [Serializable]
    public class ConfigFileException : UploaderException
    {
        public ConfigFileException(EExitCode exitCode) : base(exitCode) {}
    }

    [Serializable]
    public class JsonFileException : UploaderException
    {
        public JsonFileException(EExitCode exitCode) : base(exitCode) { }
    }
}
