// Stand-in for SQL Server, which can't be had here: listens on 127.0.0.1:1433, speaks the part of TDS
// that the page's two sp_executesql commands use, and runs each statement on SQLite.
// Usage: SqlServer <schema.sql> <database file>; the schema is run when the file does not exist yet.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

// Accepts each loopback connection on its own thread, answers prelogin and login with fixed
// replies, and runs sp_executesql statements on SQLite, returning rows or errors as TDS tokens.
string cs = "Data Source=" + args[1];
bool create = !File.Exists(args[1]);
using (var db = new SqliteConnection(cs))
{
    db.Open();
    if (create) new SqliteCommand(File.ReadAllText(args[0]), db).ExecuteNonQuery();
}
byte[] collation = { 9, 4, 0xD0, 0, 0x34 };
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client)
{
    using var stream = client.GetStream();
    using var db = new SqliteConnection(cs);
    db.Open();
    try
    {
        while (true)
        {
            var (type, msg) = Receive(stream);
            var w = new BinaryWriter(new MemoryStream());
            if (type == 0x12) w.Write(new byte[] { 1, 0, 6, 0, 1, 0xFF, 2 });
            else if (type == 0x10)
            {
                // Login gets a fixed reply whatever user and password it carries, whereas SQL
                // Server checks them.
                w.Write(new byte[] { 0xE3, 8, 0, 7, 5 }); w.Write(collation); w.Write((byte)0);
                w.Write(new byte[] { 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 15, 0, 0, 0 });
                Done(w, 0, 0);
            }
            else if (type == 0x03) Execute(db, msg, w);
            Send(stream, ((MemoryStream)w.BaseStream).ToArray());
        }
    }
    catch (IOException) { }
}

// Runs an sp_executesql RPC: the statement, its declarations, then the named NVARCHAR parameters.
void Execute(SqliteConnection db, byte[] msg, BinaryWriter w)
{
    int p = BitConverter.ToInt32(msg, 0) + 6;
    var cmd = db.CreateCommand();
    for (int i = 0; p < msg.Length; i++)
    {
        string name = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
        p += 1 + msg[p] * 2 + 11;
        int len = BitConverter.ToUInt16(msg, p - 2);
        object value = len == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(msg, p, len);
        p += len == 0xFFFF ? 0 : len;
        if (i == 0) cmd.CommandText = (string)value;
        else if (i > 1) cmd.Parameters.AddWithValue(name, value);
    }
    try
    {
        using var reader = cmd.ExecuteReader();
        if (reader.FieldCount == 0) { Done(w, 0x10, reader.RecordsAffected); return; }
        w.Write((byte)0x81); w.Write((ushort)reader.FieldCount);
        for (int c = 0; c < reader.FieldCount; c++)
        {
            // Every column is described as NVARCHAR(4000) and sent as text, whereas SQL Server
            // reports each column's own type.
            w.Write(0); w.Write((ushort)1); w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(collation);
            w.Write((byte)reader.GetName(c).Length); w.Write(Encoding.Unicode.GetBytes(reader.GetName(c)));
        }
        long rows = 0;
        for (; reader.Read(); rows++)
        {
            w.Write((byte)0xD1);
            for (int c = 0; c < reader.FieldCount; c++)
            {
                if (reader.IsDBNull(c)) { w.Write((ushort)0xFFFF); continue; }
                var b = Encoding.Unicode.GetBytes(reader.GetValue(c).ToString()!);
                w.Write((ushort)b.Length); w.Write(b);
            }
        }
        Done(w, 0x10, rows);
    }
    catch (SqliteException e)
    {
        var text = Encoding.Unicode.GetBytes(e.Message);
        w.Write((byte)0xAA); w.Write((ushort)(text.Length + 14)); w.Write(50000); w.Write((byte)1); w.Write((byte)16);
        w.Write((ushort)e.Message.Length); w.Write(text); w.Write((ushort)0); w.Write(0);
        Done(w, 2, 0);
    }
}

static void Done(BinaryWriter w, int status, long count)
{
    w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)0); w.Write(count);
}

static (byte, byte[]) Receive(Stream s)
{
    var msg = new MemoryStream();
    var head = new byte[8];
    do
    {
        s.ReadExactly(head);
        var body = new byte[(head[2] << 8 | head[3]) - 8];
        s.ReadExactly(body);
        msg.Write(body);
    } while ((head[1] & 1) == 0);
    return (head[0], msg.ToArray());
}

static void Send(Stream s, byte[] body)
{
    int n = body.Length + 8;
    s.Write(new byte[] { 4, 1, (byte)(n >> 8), (byte)n, 0, 0, 1, 0 });
    s.Write(body);
}
