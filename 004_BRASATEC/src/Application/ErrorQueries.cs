using System.Collections.Generic;

namespace BRASATEC.Application
{
    /// <summary>
    /// One problem found by an error query.
    /// </summary>
    public class ErrorQueryInfo
    {
        public ErrorQueryInfo(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>
    /// The problems found by an error query; an empty list means no problem was found.
    /// </summary>
    public class ErrorQueryList : List<ErrorQueryInfo>
    {
        public void Add(string message)
        {
            Add(new ErrorQueryInfo(message));
        }
    }

    /// <summary>
    /// Implemented by objects that can check themselves for errors.
    /// </summary>
    public interface ISupportErrorQueries
    {
        IEnumerable<ErrorQueryInfo> QueryErrors(object obj = null);
    }
}
