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

    private int level;
    public int GetLevel() { return level; }
    private void SetLevel(int value) { level = value; }

    private string user;
    public string GetUser() { return user; }
    private void SetUser(string value) { user = value; }

    private string host;
    public string GetHost() { return host; }
    private void SetHost(string value) { host = value; }

    private int processId;
    public int GetProcessId() { return processId; }
    private void SetProcessId(int value) { processId = value; }

    private string description;
    public string GetDescription() { return description; }
    private void SetDescription(string value) { description = value; }

    public SessionRecord(DateTime time, Guid id, Guid parentId, string name, int level, string host, string description, int processId, string user)
    {
        SetTime(time);
        SetId(id);
        SetParentId(parentId);
        SetName(name);
        SetLevel(level);
        SetHost(host);
        SetDescription(description);
        SetProcessId(processId);
        SetUser(user);
    }

    /// <summary>
    /// Reads a record in the order WriteTo writes it; reading past the end throws.
    /// </summary>
    public SessionRecord(BinaryReader reader)
    {
        SetTime(DateTime.FromBinary(reader.ReadInt64()));
        SetProcessId(reader.ReadInt32());
        SetName(reader.ReadString());
        SetLevel(reader.ReadInt32());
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
        bw.Write(GetProcessId());
        // BinaryWriter.Write(string) throws on null, so name, host, description and user must be set
        // before calling.
        bw.Write(GetName());
        bw.Write(GetLevel());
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
