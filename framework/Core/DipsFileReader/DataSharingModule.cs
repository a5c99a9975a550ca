// The maker's data-sharing module, by which programs hand objects to each other through files
// (e.g. a Dips .dipsresults file holding DipsAPI.DipsResults). Plain form: the object's XML
// serialization (System.Xml.Serialization) of a registered type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Rocscience.DataSharing
{
    public static class DataSharingModule
    {
        private static readonly HashSet<Type> Registered = new HashSet<Type>();

        /// <summary>Names a type that files may hold; Register() on the result makes it readable.</summary>
        public static Registration Register<T>() => new Registration(typeof(T));

        /// <summary>Reads the object of a registered type from the file.</summary>
        public static object LoadObject(string fileName, Type type)
        {
            lock (Registered)
            {
                if (!Registered.Contains(type))
                    throw new InvalidOperationException(type.Name + " is not registered for data sharing.");
            }
            using (var stream = File.OpenRead(fileName))
                return new XmlSerializer(type).Deserialize(stream);
        }

        public class Registration
        {
            private readonly Type _type;

            internal Registration(Type type)
            {
                _type = type;
            }

            public void Register()
            {
                lock (Registered)
                    Registered.Add(_type);
            }
        }
    }
}
