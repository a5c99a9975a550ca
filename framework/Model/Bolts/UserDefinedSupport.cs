using System;

namespace RFC.UserDefSupport
{
    /// <summary>A support function defined by the user, which user-defined bolts refer to by ID.</summary>
    public partial class UserDefinedSupport
    {
        public UserDefinedSupport(string name)
        {
            Name = name;
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>A copy with the same ID.</summary>
        public UserDefinedSupport(UserDefinedSupport other)
        {
            Name = other.Name;
            ID = other.ID;
        }

        public string Name { get; set; }
        public string ID { get; set; }

        public object clone() => new UserDefinedSupport(this);
    }
}
