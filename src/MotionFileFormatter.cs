/*
 * Subclass of System.Runtime.Serialization.Formatter whose only working members are Binder,
 * Context and SurrogateSelector, each backed by a plain field. Deserialize and every Write
 * override throw NotSupportedException. Serialize returns without touching the stream or the
 * graph. No shown code reads the stored binder, context or selector, so setting them has no effect
 * on output.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

// Legacy formater for old *.motion files
public class MotionFileFormatter : Formatter
{
    /// <summary>
    /// These start null or default until a caller assigns them through the properties.
    /// </summary>
    private ISurrogateSelector surrogateSelector;
    private StreamingContext context;
    private SerializationBinder binder;

    /// <summary>
    /// Formatter declares these three properties abstract, so a concrete subclass must implement
    /// them; here each just stores and returns its value.
    /// </summary>
    public override SerializationBinder Binder
    {
        get
        {
            return binder;
        }
        set
        {
            binder = value;
        }
    }

    public override StreamingContext Context
    {
        get
        {
            return context;
        }
        set
        {
            context = value;
        }
    }

    public override ISurrogateSelector SurrogateSelector
    {
        get
        {
            return surrogateSelector;
        }
        set
        {
            surrogateSelector = value;
        }
    }

    /// <summary>
    /// Any call, whatever the stream, ends in NotSupportedException, and nothing is read.
    /// </summary>
    public override object Deserialize(Stream serializationStream)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns at once: nothing is written, and no exception is raised.
    /// </summary>
    public override void Serialize(Stream serializationStream, object graph)
    {
    }

    /// <summary>
    /// Formatter declares each Write method abstract, so every one must be overridden here. Each
    /// throws NotSupportedException if it is ever reached.
    /// </summary>
    protected override void WriteArray(object obj, string name, Type memberType)
    {
        throw new NotSupportedException();
    }

    protected override void WriteBoolean(bool val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteByte(byte val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteChar(char val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteDateTime(DateTime val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteDecimal(decimal val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteDouble(double val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteInt16(short val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteInt32(int val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteInt64(long val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteObjectRef(object obj, string name, Type memberType)
    {
        throw new NotSupportedException();
    }

    protected override void WriteSByte(sbyte val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteSingle(float val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteTimeSpan(TimeSpan val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteUInt16(ushort val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteUInt32(uint val, string name)
    {
        throw new NotSupportedException();
    }

    protected override void WriteUInt64(ulong val, string name)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Value types get the same treatment as the other Write overrides: they throw rather than
    /// write.
    /// </summary>
    protected override void WriteValueType(object obj, string name, Type memberType)
    {
        throw new NotSupportedException();
    }
}
