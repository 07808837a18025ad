/*
 * Holds a key and value that cannot change after construction; a null key is stored as an empty
 * string.
 */
namespace QuameLor.Core
{
    public class MyKeyValuePair<T>
    {
        public MyKeyValuePair(string key, T value)
        {
            Key = key ?? string.Empty;
            Value = value;
        }

        public string Key { get; private set; }
        public T Value { get; private set; }
    }
}
