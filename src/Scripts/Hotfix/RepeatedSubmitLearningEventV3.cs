/*
 * Encodes and decodes a protobuf message whose only field, number 1, repeats byte strings.
 * Parsing, writing and size calculation all use one bytes codec with tag 10, so the three agree on
 * the wire layout. Copying and merging append entries, and equality compares the entry lists in
 * order.
 */
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learning events of a unit in the third (protobuf) form: field 1 repeats the submitted
    /// events, each kept as its encoded bytes.
    /// </summary>
    public sealed class RepeatedSubmitLearningEventV3 : IMessage<RepeatedSubmitLearningEventV3>
    {
        private static readonly MessageParser<RepeatedSubmitLearningEventV3> _parser =
            new MessageParser<RepeatedSubmitLearningEventV3>(() => new RepeatedSubmitLearningEventV3());

        /// <summary>
        /// Tag 10 is field number 1 shifted left three bits (8) plus wire type 2 for
        /// length-delimited data; it must match the case in MergeFrom.
        /// </summary>
        private static readonly FieldCodec<ByteString> _eventCodec = FieldCodec.ForBytes(10);

        public static MessageParser<RepeatedSubmitLearningEventV3> Parser => _parser;

        /// <summary>The submitted learning events (field 1).</summary>
        public RepeatedField<ByteString> RepeatedSubmitLearningEvent { get; } = new RepeatedField<ByteString>();

        /// <summary>No generated descriptor is kept for this hand-written message.</summary>
        MessageDescriptor IMessage.Descriptor => null;

        public RepeatedSubmitLearningEventV3()
        {
        }

        public RepeatedSubmitLearningEventV3(RepeatedSubmitLearningEventV3 other)
        {
            // Copies by appending the other message's entries to this empty list, so passing null
            // gives an empty message.
            MergeFrom(other);
        }

        public RepeatedSubmitLearningEventV3 Clone()
        {
            return new RepeatedSubmitLearningEventV3(this);
        }

        public void MergeFrom(RepeatedSubmitLearningEventV3 other)
        {
            if (other != null)
            {
                // Appends rather than replaces: merging a message with two entries into one with
                // three leaves five, with duplicates kept.
                RepeatedSubmitLearningEvent.Add(other.RepeatedSubmitLearningEvent);
            }
        }

        public void MergeFrom(CodedInputStream input)
        {
            uint tag;
            // ReadTag returns 0 at the end of input, which ends the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 10: RepeatedSubmitLearningEvent.AddEntriesFrom(input, _eventCodec); break;
                    // Any other field is skipped and dropped, so WriteTo never writes it back.
                    default: input.SkipLastField(); break;
                }
            }
        }

        public void WriteTo(CodedOutputStream output)
        {
            RepeatedSubmitLearningEvent.WriteTo(output, _eventCodec);
        }

        public int CalculateSize()
        {
            return RepeatedSubmitLearningEvent.CalculateSize(_eventCodec);
        }

        public bool Equals(RepeatedSubmitLearningEventV3 other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            return RepeatedSubmitLearningEvent.Equals(other.RepeatedSubmitLearningEvent);
        }

        public override bool Equals(object other)
        {
            return Equals(other as RepeatedSubmitLearningEventV3);
        }

        public override int GetHashCode()
        {
            return RepeatedSubmitLearningEvent.GetHashCode();
        }
    }
}
