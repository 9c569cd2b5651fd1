/*
 * Hand-written protobuf message with fourteen fields. WriteTo and CalculateSize must agree field
 * by field. Both skip a field that still holds its default (empty string, zero number or enum,
 * empty bytes), as proto3 does, and CalculateSize counts each written field as one tag byte plus
 * its encoded value. MergeFrom(CodedInputStream) reads tags until the input ends and sets the
 * fields it knows; Parser builds messages through it. MergeFrom(Msg) copies only non-default
 * fields, which is how Clone builds its copy.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Common
{
    /// <summary>
    /// One live-class message as it goes over the IM channels: a protobuf message (base64 text on
    /// the wire) whose fields match the JSON form that LivePlayerManager reads ("conversationType",
    /// "msgType", "msgText", "from", ..., "expand"). Field numbers follow that order.
    /// </summary>
    public sealed class Msg : IMessage<Msg>
    {
        /// <summary>
        /// Shared parser. Its factory gives each parse a fresh Msg with every field at its default,
        /// which MergeFrom(CodedInputStream) then fills.
        /// </summary>
        private static readonly MessageParser<Msg> _parser = new MessageParser<Msg>(() => new Msg());

        public static MessageParser<Msg> Parser => _parser;

        /// <summary>
        /// Strings start as string.Empty and Expand as ByteString.Empty, so the Length checks in
        /// MergeFrom, WriteTo and CalculateSize work on a fresh message.
        /// </summary>
        public string Version { get; set; } = string.Empty;
        public ConversationType ConversationType { get; set; }
        public MsgType MsgType { get; set; }
        public string MsgText { get; set; } = string.Empty;
        public string From { get; set; } = string.Empty;
        public string NickName { get; set; } = string.Empty;
        public string Avatar { get; set; } = string.Empty;
        public string To { get; set; } = string.Empty;
        /// <summary>
        /// Written as an int64 varint: a positive value takes one to nine bytes, a negative one
        /// always takes ten.
        /// </summary>
        public long Time { get; set; }
        public Role Role { get; set; }
        public ImSdkType Im { get; set; }
        public string Group { get; set; } = string.Empty;
        public string MsgId { get; set; } = string.Empty;
        public ByteString Expand { get; set; } = ByteString.Empty;

        /// <summary>No generated descriptor is kept for this hand-written message.</summary>
        MessageDescriptor IMessage.Descriptor => null;

        public Msg()
        {
        }

        /// <summary>
        /// Starts from all defaults and merges other in; a null other leaves an all-default
        /// message.
        /// </summary>
        public Msg(Msg other)
        {
            MergeFrom(other);
        }

        public Msg Clone()
        {
            return new Msg(this);
        }

        /// <summary>
        /// A field in other that holds its default never overwrites ours. Merging {From="a",
        /// Time=0} into {From="b", Time=5} gives From "a" and Time 5, so merging cannot clear a
        /// field.
        /// </summary>
        public void MergeFrom(Msg other)
        {
            if (other == null)
            {
                return;
            }
            if (other.Version.Length != 0) Version = other.Version;
            if (other.ConversationType != 0) ConversationType = other.ConversationType;
            if (other.MsgType != 0) MsgType = other.MsgType;
            if (other.MsgText.Length != 0) MsgText = other.MsgText;
            if (other.From.Length != 0) From = other.From;
            if (other.NickName.Length != 0) NickName = other.NickName;
            if (other.Avatar.Length != 0) Avatar = other.Avatar;
            if (other.To.Length != 0) To = other.To;
            if (other.Time != 0) Time = other.Time;
            if (other.Role != 0) Role = other.Role;
            if (other.Im != 0) Im = other.Im;
            if (other.Group.Length != 0) Group = other.Group;
            if (other.MsgId.Length != 0) MsgId = other.MsgId;
            if (other.Expand.Length != 0) Expand = other.Expand;
        }

        /// <summary>
        /// Each tag is the field number shifted left three bits, ORed with the wire type. 34 is
        /// field 4 (4&lt;&lt;3 = 32) with type 2, length-delimited; 72 is field 9 with type 0,
        /// varint. ReadTag gives 0 at the end of input, which ends the loop. A field seen twice
        /// keeps the later value, and tags not listed are passed over with SkipLastField and not
        /// kept.
        /// </summary>
        public void MergeFrom(CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 10: Version = input.ReadString(); break;
                    case 16: ConversationType = (ConversationType)input.ReadEnum(); break;
                    case 24: MsgType = (MsgType)input.ReadEnum(); break;
                    case 34: MsgText = input.ReadString(); break;
                    case 42: From = input.ReadString(); break;
                    case 50: NickName = input.ReadString(); break;
                    case 58: Avatar = input.ReadString(); break;
                    case 66: To = input.ReadString(); break;
                    case 72: Time = input.ReadInt64(); break;
                    case 80: Role = (Role)input.ReadEnum(); break;
                    case 88: Im = (ImSdkType)input.ReadEnum(); break;
                    case 98: Group = input.ReadString(); break;
                    case 106: MsgId = input.ReadString(); break;
                    case 114: Expand = input.ReadBytes(); break;
                    default: input.SkipLastField(); break;
                }
            }
        }

        /// <summary>
        /// Fields go out in field-number order with the same tags that MergeFrom reads, so the
        /// written bytes parse back to the same field values.
        /// </summary>
        public void WriteTo(CodedOutputStream output)
        {
            if (Version.Length != 0) { output.WriteRawTag(10); output.WriteString(Version); }
            if (ConversationType != 0) { output.WriteRawTag(16); output.WriteEnum((int)ConversationType); }
            if (MsgType != 0) { output.WriteRawTag(24); output.WriteEnum((int)MsgType); }
            if (MsgText.Length != 0) { output.WriteRawTag(34); output.WriteString(MsgText); }
            if (From.Length != 0) { output.WriteRawTag(42); output.WriteString(From); }
            if (NickName.Length != 0) { output.WriteRawTag(50); output.WriteString(NickName); }
            if (Avatar.Length != 0) { output.WriteRawTag(58); output.WriteString(Avatar); }
            if (To.Length != 0) { output.WriteRawTag(66); output.WriteString(To); }
            if (Time != 0) { output.WriteRawTag(72); output.WriteInt64(Time); }
            if (Role != 0) { output.WriteRawTag(80); output.WriteEnum((int)Role); }
            if (Im != 0) { output.WriteRawTag(88); output.WriteEnum((int)Im); }
            if (Group.Length != 0) { output.WriteRawTag(98); output.WriteString(Group); }
            if (MsgId.Length != 0) { output.WriteRawTag(106); output.WriteString(MsgId); }
            if (Expand.Length != 0) { output.WriteRawTag(114); output.WriteBytes(Expand); }
        }

        /// <summary>
        /// Must count exactly what WriteTo writes. Every field number here is below 16, so its tag
        /// fits in one byte, hence the 1 added each time. For MsgText "hi" that is 1 + 1 length
        /// byte + 2 = 4.
        /// </summary>
        public int CalculateSize()
        {
            int size = 0;
            if (Version.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Version);
            if (ConversationType != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)ConversationType);
            if (MsgType != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)MsgType);
            if (MsgText.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(MsgText);
            if (From.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(From);
            if (NickName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(NickName);
            if (Avatar.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Avatar);
            if (To.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(To);
            if (Time != 0) size += 1 + CodedOutputStream.ComputeInt64Size(Time);
            if (Role != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)Role);
            if (Im != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)Im);
            if (Group.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Group);
            if (MsgId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(MsgId);
            if (Expand.Length != 0) size += 1 + CodedOutputStream.ComputeBytesSize(Expand);
            return size;
        }

        /// <summary>
        /// Compares every field by value; ByteString's == compares bytes, so two Expand values with
        /// the same content are equal.
        /// </summary>
        public bool Equals(Msg other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            return Version == other.Version && ConversationType == other.ConversationType
                && MsgType == other.MsgType && MsgText == other.MsgText && From == other.From
                && NickName == other.NickName && Avatar == other.Avatar && To == other.To
                && Time == other.Time && Role == other.Role && Im == other.Im
                && Group == other.Group && MsgId == other.MsgId && Expand == other.Expand;
        }

        public override bool Equals(object other)
        {
            return Equals(other as Msg);
        }

        /// <summary>
        /// Hashes only six of the fields that Equals compares, so equal messages always hash alike,
        /// while messages that differ only in the other fields share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(MsgType, ConversationType, From, To, Time, MsgId);
        }

        /// <summary>
        /// Shows only the routing fields; the text, sender details and Expand are left out.
        /// </summary>
        public override string ToString()
        {
            return $"Msg {{ msgType: {MsgType}, conversationType: {ConversationType}, from: {From}, to: {To}, msgId: {MsgId} }}";
        }
    }
}
