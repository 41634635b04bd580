/*
 * Records the walker's _position field when created and writes it back on Dispose, so reads inside
 * a using block are undone. Commit records the current value instead, keeping everything read so
 * far. Calling Commit after Dispose throws.
 */
using System;
using Bratalin.Validator;

namespace Bratalin.Validator.Parser
{
    class TokenWalkerTransaction : IDisposable
    {
        int _startPosition;
        readonly TokenWalker _walker;
        bool _disposed;

        public TokenWalkerTransaction(TokenWalker walker)
        {
            _walker = walker;
            _startPosition = (int)_walker.ReadPrivateField("_position");
        }

        public void Commit()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Can't use TokenWalkerTransaction after it's disposed.");
            }
            _startPosition = (int)_walker.ReadPrivateField("_position");
        }

        public void Dispose()
        {
            _walker.SetPrivateField("_position", _startPosition);
            _disposed = true;
        }
    }
}
