namespace ELVITRO.Software.Data.Shared
{
    using System.Collections.Generic;

    /// <summary>
    /// The envelope of every server answer. A new instance means success, as offline results are
    /// plain new instances that callers treat as successful.
    /// </summary>
    public class ResponseDto<T>
    {
        public T Data { get; set; }

        public ResponseStatus Status { get; set; } = ResponseStatus.Success;

        public List<Message> ResponseMessages { get; set; } = new List<Message>();
    }

    /// <summary>
    /// The envelope of a request body.
    /// </summary>
    public class RequestDto<T>
    {
        public T Data { get; set; }
    }

    public class Message
    {
        public MessageType MessageType { get; set; }

        public string MessageText { get; set; }

        public MessageValueType MessageValueType { get; set; }

        public string MessageKey { get; set; }
    }

    public enum ResponseStatus
    {
        Success = 0,
        Error = 1,
        Question = 2
    }

    public enum MessageType
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }

    public enum MessageValueType
    {
        VALUE = 0,
        KEY = 1
    }
}
