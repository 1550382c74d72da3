// Stand-in for CSharpVitamins.ShortGuid: a Guid written as 22 URL-safe base64 characters.
using System;

namespace CSharpVitamins
{
    public readonly struct ShortGuid
    {
        public ShortGuid(Guid guid)
        {
            Guid = guid;
            Value = Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').Substring(0, 22);
        }

        public Guid Guid { get; }

        public string Value { get; }

        public static ShortGuid NewGuid() => new ShortGuid(Guid.NewGuid());

        public override string ToString() => Value;

        public static implicit operator string(ShortGuid shortGuid) => shortGuid.Value;
    }
}
