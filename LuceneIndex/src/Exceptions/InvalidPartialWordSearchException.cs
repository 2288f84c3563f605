using System;

namespace LuceneIndex.Exceptions
{
    /// <summary>
    /// Thrown when the search term provided is considered invalid for partial word searching.
    /// E.g. the word is too short.
    /// </summary>
    public class InvalidPartialWordSearchException : Exception
    {
        /// <summary>
        /// Only a message constructor is provided.
        /// </summary>
        public InvalidPartialWordSearchException(string message) : base(message) { }
    }
}
