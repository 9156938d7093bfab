using System;

namespace Torritix.Toad.SmartGrid.Model
{
    /// <summary>
    /// A grid dashboard: its queries, each run on every schema of every connection. Saved with a
    /// BinaryFormatter.
    /// </summary>
    [Serializable]
    public class SmartGridModel
    {
        public SmartGridConnection[] Connections { get; set; } = new SmartGridConnection[0];
        public SmartGridQuery[] Queries { get; set; } = new SmartGridQuery[0];
    }

    [Serializable]
    public class SmartGridConnection
    {
        public string ConnectionIdentifier { get; set; }
        public string[] Schemas { get; set; }
    }

    /// <summary>
    /// A named query; each edit of its statement adds a version, and the last one is run.
    /// </summary>
    [Serializable]
    public class SmartGridQuery
    {
        public string Name { get; set; }
        public SmartGridVersion[] Versions { get; set; }
        public string[] Formats { get; set; }
    }

    [Serializable]
    public class SmartGridVersion
    {
        public string Query { get; set; }
    }
}
