using System;
using System.Linq;
using System.IO;

/// <summary>
/// Session record that can be written into a stream.
/// </summary>
internal sealed class SessionRecord
{
    private DateTime time;
    public DateTime GetTime() { return time; }
    private void SetTime(DateTime value) { time = value; }

    private Guid id;
    public Guid GetId() { return id; }
    private void SetId(Guid value) { id = value; }

    private Guid parentId;
    public Guid GetParentId() { return parentId; }
    private void SetParentId(Guid value) { parentId = value; }

    private string name;
    public string GetName() { return name; }
    private void SetName(string value) { name = value; }

    private int threadId;
    public int GetThreadId() { return threadId; }
    private void SetThreadId(int value) { threadId = value; }

    private string user;
    public string GetUser() { return user; }
    private void SetUser(string value) { user = value; }

    private string host;
    public string GetHost() { return host; }
    private void SetHost(string value) { host = value; }

    private int eventType;
    public int GetEventType() { return eventType; }
    private void SetEventType(int value) { eventType = value; }

    private string description;
    public string GetDescription() { return description; }
    private void SetDescription(string value) { description = value; }

    public SessionRecord(DateTime time, Guid id, Guid parentId, string name, int threadId, string host, string description, int eventType, string user)
    {
        SetTime(time);
        SetId(id);
        SetParentId(parentId);
        SetName(name);
        SetThreadId(threadId);
        SetHost(host);
        SetDescription(description);
        SetEventType(eventType);
        SetUser(user);
    }

    /// <summary>
    /// Reads a record in the order WriteTo writes it; reading past the end throws.
    /// </summary>
    public SessionRecord(BinaryReader reader)
    {
        SetTime(DateTime.FromBinary(reader.ReadInt64()));
        SetEventType(reader.ReadInt32());
        SetName(reader.ReadString());
        SetThreadId(reader.ReadInt32());
        SetId(new Guid(reader.ReadBytes(16)));
        SetParentId(new Guid(reader.ReadBytes(16)));
        SetHost(reader.ReadString());
        SetDescription(reader.ReadString());
        SetUser(reader.ReadString());
    }

    /// <summary>
    /// Writes record into stream
    /// </summary>
    public void WriteTo(Stream input)
    {
        // The record is built in memory first and written to input in a single Write call, so a
        // failure while serializing leaves input untouched.
        MemoryStream target = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(target);
        // Field order here is the wire format; a reader must read in the same order.
        bw.Write(GetTime().ToBinary());
        bw.Write(GetEventType());
        // BinaryWriter.Write(string) throws on null, so name, host, description and user must be set
        // before calling.
        bw.Write(GetName());
        bw.Write(GetThreadId());
        // Each Guid is written as its raw 16 bytes with no length prefix.
        bw.Write(GetId().ToByteArray());
        bw.Write(GetParentId().ToByteArray());
        bw.Write(GetHost());
        bw.Write(GetDescription());
        bw.Write(GetUser());
        bw.Flush();
        byte[] buffer = target.ToArray();
        input.Write(buffer, 0, buffer.Length);
    }
}
