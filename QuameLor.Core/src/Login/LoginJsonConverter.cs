using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using C = ObfusticationCore.ObfuscatedString;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// Reads and writes any AppLogin subtype as JSON, recording the concrete type name in a "clazz"
    /// field so the right subtype comes back on read.
    /// </summary>
    public class LoginJsonConverter : JsonConverter
    {
        /// <summary>
        /// The tag holds the bare type name, so renaming a subclass makes saved JSON for it
        /// unreadable.
        /// </summary>
        private const string FIELD_NAME_CLAZZ = "clazz";

        [ThreadStatic]
        private static bool isReading;

        [ThreadStatic]
        private static bool isWriting;

        public LoginJsonConverter() { }

        public override bool CanConvert(Type objectType)
        {
            // Also matches subclasses, so this converter handles every AppLogin-derived type, not
            // only the base type.
            return typeof(AppLogin).IsAssignableFrom(objectType);
        }

        public override bool CanRead
        {
            get { return !isReading; }
        }

        public override bool CanWrite
        {
            get { return !isWriting; }
        }

        private static T ReadSubtype<T>(JObject jo, JsonSerializer serializer)
        {
            isReading = true;
            try
            {
                return jo.ToObject<T>(serializer);
            }
            finally
            {
                isReading = false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load the JSON for the Result into a JObject
            JObject jo = JObject.Load(reader);

            // Read the clazz field from the JSON object, which we then use to determine the type of JSON to parse.
            string clazz = jo[FIELD_NAME_CLAZZ]?.Value<string>();

            // Each check compares against typeof(...).Name, which is the same string WriteJson
            // stores, so the pair stays in step without a hand-written table.
            if (clazz == typeof(AppLogin602).Name)
            {
                // We know that the JSON we’re looking at is a seldetor-type AppLogin, so go ahead an parse it into an AppLogin602 object
                return ReadSubtype<AppLogin602>(jo, serializer);
            }

            if (clazz == typeof(AppLoginCompany).Name)
            {
                // We know that the JSON we’re looking at is an AppLoginCompany object, so go ahead an parse it into an AppLoginCompany object
                return ReadSubtype<AppLoginCompany>(jo, serializer);
            }

            if (clazz == typeof(AppLoginOther).Name)
            {
                // We know that the JSON we’re looking at is an AppLoginOther object, so go ahead an parse it into an AppLoginOther object
                return ReadSubtype<AppLoginOther>(jo, serializer);
            }

            if (clazz == typeof(AppLoginSofa).Name)
            {
                // We know that the JSON we’re looking at is an AppLoginSofa object, so go ahead an parse it into an AppLoginSofa object
                return ReadSubtype<AppLoginSofa>(jo, serializer);
            }

            if (clazz == typeof(AppLoginMSEntra).Name)
            {
                // We know that the JSON we’re looking at is an AppLoginMSEntra object, so go ahead an parse it into an AppLoginMSEntra object
                return ReadSubtype<AppLoginMSEntra>(jo, serializer);
            }

            // Reached when the tag is missing (clazz is null) or names a type not listed above; a
            // new AppLogin subtype needs its own branch here or reading it fails.
            throw new JsonSerializationException(C.l(10118) + clazz + C.l(3243));
        }

        /// <summary>
        /// ReadJson depends on the tag written here; both sides must use the same field name and
        /// Type.Name.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Write out the current object in JSON format to a new JObject
            JObject jo;
            isWriting = true;
            try
            {
                jo = JObject.FromObject(value, serializer);
            }
            finally
            {
                isWriting = false;
            }

            // Extract the name of the object type, which we'll use to determine the object type when we deserialize it later.
            string clazz = ((AppLogin)value).GetType().Name;

            // Push the name of the object type to the front.
            jo.AddFirst(new JProperty(FIELD_NAME_CLAZZ, clazz));

            // Finish writing out the AppLogin to the JsonWriter
            jo.WriteTo(writer);
        }
    }
}
