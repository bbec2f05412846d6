#nullable enable
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32.Foundation
{
    public struct __CHAR_129
    {
        private const int SpanLength = 129;
        public CHAR _0;
        public CHAR _1;
        public CHAR _2;
        public CHAR _3;
        public CHAR _4;
        public CHAR _5;
        public CHAR _6;
        public CHAR _7;
        public CHAR _8;
        public CHAR _9;
        public CHAR _10;
        public CHAR _11;
        public CHAR _12;
        public CHAR _13;
        public CHAR _14;
        public CHAR _15;
        public CHAR _16;
        public CHAR _17;
        public CHAR _18;
        public CHAR _19;
        public CHAR _20;
        public CHAR _21;
        public CHAR _22;
        public CHAR _23;
        public CHAR _24;
        public CHAR _25;
        public CHAR _26;
        public CHAR _27;
        public CHAR _28;
        public CHAR _29;
        public CHAR _30;
        public CHAR _31;
        public CHAR _32;
        public CHAR _33;
        public CHAR _34;
        public CHAR _35;
        public CHAR _36;
        public CHAR _37;
        public CHAR _38;
        public CHAR _39;
        public CHAR _40;
        public CHAR _41;
        public CHAR _42;
        public CHAR _43;
        public CHAR _44;
        public CHAR _45;
        public CHAR _46;
        public CHAR _47;
        public CHAR _48;
        public CHAR _49;
        public CHAR _50;
        public CHAR _51;
        public CHAR _52;
        public CHAR _53;
        public CHAR _54;
        public CHAR _55;
        public CHAR _56;
        public CHAR _57;
        public CHAR _58;
        public CHAR _59;
        public CHAR _60;
        public CHAR _61;
        public CHAR _62;
        public CHAR _63;
        public CHAR _64;
        public CHAR _65;
        public CHAR _66;
        public CHAR _67;
        public CHAR _68;
        public CHAR _69;
        public CHAR _70;
        public CHAR _71;
        public CHAR _72;
        public CHAR _73;
        public CHAR _74;
        public CHAR _75;
        public CHAR _76;
        public CHAR _77;
        public CHAR _78;
        public CHAR _79;
        public CHAR _80;
        public CHAR _81;
        public CHAR _82;
        public CHAR _83;
        public CHAR _84;
        public CHAR _85;
        public CHAR _86;
        public CHAR _87;
        public CHAR _88;
        public CHAR _89;
        public CHAR _90;
        public CHAR _91;
        public CHAR _92;
        public CHAR _93;
        public CHAR _94;
        public CHAR _95;
        public CHAR _96;
        public CHAR _97;
        public CHAR _98;
        public CHAR _99;
        public CHAR _100;
        public CHAR _101;
        public CHAR _102;
        public CHAR _103;
        public CHAR _104;
        public CHAR _105;
        public CHAR _106;
        public CHAR _107;
        public CHAR _108;
        public CHAR _109;
        public CHAR _110;
        public CHAR _111;
        public CHAR _112;
        public CHAR _113;
        public CHAR _114;
        public CHAR _115;
        public CHAR _116;
        public CHAR _117;
        public CHAR _118;
        public CHAR _119;
        public CHAR _120;
        public CHAR _121;
        public CHAR _122;
        public CHAR _123;
        public CHAR _124;
        public CHAR _125;
        public CHAR _126;
        public CHAR _127;
        public CHAR _128;
        public readonly int Length => SpanLength;
        [UnscopedRef]
        public Span<CHAR> AsSpan() => MemoryMarshal.CreateSpan(ref _0, SpanLength);
        [UnscopedRef]
        public readonly ReadOnlySpan<CHAR> AsReadOnlySpan() => MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in _0), SpanLength);
        public static implicit operator __CHAR_129(ReadOnlySpan<CHAR> value)
        {
            Unsafe.SkipInit<__CHAR_129>(out __CHAR_129 result);
            value.CopyTo(result.AsSpan());
            var start = value.Length;
            result.AsSpan()[start..].Clear();
            return result;
        }
    }

    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
    [DebuggerDisplay("{Value}")]
    public readonly struct NTSTATUS : IEquatable<NTSTATUS>
    {
        public readonly int Value;
        public NTSTATUS(int value) => Value = value;
        public static implicit operator int(NTSTATUS value) => value.Value;
        public static explicit operator NTSTATUS(int value) => new NTSTATUS(value);
        public static bool operator ==(NTSTATUS left, NTSTATUS right) => left.Value == right.Value;
        public static bool operator !=(NTSTATUS left, NTSTATUS right) => !(left == right);
        public bool Equals(NTSTATUS other) => Value == other.Value;
        public override bool Equals(object? obj) => obj is NTSTATUS other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => "0x" + Value.ToString("x");
        public static implicit operator uint(NTSTATUS value) => unchecked((uint)value.Value);
        public static explicit operator NTSTATUS(uint value) => new NTSTATUS(unchecked((int)value));
        public Severity SeverityCode => (Severity)(((uint)Value & 0xC0000000) >> 30);
        public enum Severity
        {
            Success = 0,
            Informational = 1,
            Warning = 2,
            Error = 3
        }
    }

    [DebuggerDisplay("{DebuggerDisplay}")]
    public readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
    {
        public readonly char* Value;
        public PCWSTR(char* value) => Value = value;
        public static explicit operator char*(PCWSTR value) => value.Value;
        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);
        public bool Equals(PCWSTR other) => Value == other.Value;
        public override bool Equals(object? obj) => obj is PCWSTR other && Equals(other);
        public override int GetHashCode() => unchecked((int)Value);
        public int Length
        {
            get
            {
                char* cur = Value;
                if(cur is not null)
                    while(*cur != 0)
                        ++cur;
                return checked((int)(cur - Value));
            }
        }
        public override string? ToString() => Value is not null ? new string(Value) : null;
        public ReadOnlySpan<char> AsSpan() => Value is not null ? new ReadOnlySpan<char>(Value, Length) : default;
        private string? DebuggerDisplay => ToString();
    }
}
