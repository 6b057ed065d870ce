/*
 * Keeps a set of string tags, written as comma-separated text, in a sorted list so lookups can use
 * binary search. Each tag also goes into a second sorted list, without duplicates, which the
 * element serializer reads and writes. AddTag, RemoveTag and the ISerializable read path keep the
 * two lists in step. Text enters through the string cast, the Parse methods and
 * XmlSerializableTags, and every route removes spaces from each tag before it is added.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;
using System.Text;


namespace Cyrotor
{
    /// <summary>
    /// Represent a series of string tag handled by a commans : tag1,tag2,tag3 
    /// </summary>
    public class Tags : ISerializable
    {
        /// <summary>
        /// Characters that are used as separator for the tags
        /// </summary>
        static readonly char[] Separators = { ',' };
        /// <summary>
        /// Used as separator when serializing tags
        /// </summary>
        const char Separator = ',';
        #region Fields
        /// <summary>
        /// Sorted list used by every lookup, by the indexer and by the string output. The binary
        /// searches in Contains depend on it staying sorted.
        /// </summary>
        internal Cyrotor.Collections.FastList_StaticString tagsList = new Cyrotor.Collections.FastList_StaticString();

        /// <summary>
        /// Sorted copy kept for the element serializer; AddTag inserts a tag here only when
        /// BinarySearch does not find it.
        /// </summary>
        private List<StaticString> serializableTagsList = new List<StaticString>();

        #endregion

        #region Constructors

        public Tags()
        {
        }

        public Tags(params object[] tags)
        {
            // Each argument is turned into a string and added; arguments that cannot be converted
            // are skipped.
            ParseTags(tags);
        }

        #endregion
        #region Properties
        public bool IsNullOrEmpty { get { return tagsList.Count == 0; } }
        /// <summary>
        /// Returns the length in terms of item in the list
        /// </summary>
        public int Length
        {
            get { return tagsList.Count; }
        }
        /// <summary>
        /// Gets or sets the xml serializable tags.
        /// </summary>
        /// <value>
        /// The xml serializable tags.
        /// </value>
        [XmlText]
        public string XmlSerializableTags
        {
            // Joins with a bare comma, so the setter can parse the result straight back, for
            // example "blue,red".
            get { return ToString(Separator.ToString()); }
            set
            {
                // Clears first, so assigning replaces the tags instead of adding to them; a null
                // or empty value leaves the set empty.
                Clear();
                if (!string.IsNullOrEmpty(value))
                    ParseTags(value);
            }
        }

        #endregion

        #region Indexers
        public StaticString this[int index]
        {
            get { return tagsList.Data[index]; }
        }

        #endregion

        #region Cast Operators
        public static explicit operator Tags(string tags)
        {

            Tags returnTags = new Tags();

            if (!string.IsNullOrEmpty(tags))
            {
                // Empty pieces are dropped, so "a,,b" yields two tags. Spaces are removed later by
                // AddTag(string).
                var tagSplit = tags.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < tagSplit.Length; ++i)
                {
                    returnTags.AddTag(tagSplit[i]);
                }
            }

            return returnTags;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the other set's tags one by one through AddTag(StaticString), so they also reach
        /// the serializable list.
        /// </summary>
        public void AddTag(Tags tags)
        {
            for (int j = 0; j < tags.tagsList.Count; j++)
                AddTag(tags.tagsList.Data[j]);
        }
        public void AddTag(string tag)
        {
            // Removes every space, not only the outer ones: " blue" becomes "blue" and "dark red"
            // becomes "darkred".
            tag = tag.Replace(" ", string.Empty);
            AddTag((StaticString)tag);
            return;
        }
        public void AddTag(StaticString tag)
        {
            // Locks tagsList and then serializableTagsList; any other code that takes both locks
            // must take them in this order.
            lock (this.tagsList)
            {
                lock (this.serializableTagsList)
                {
                    this.tagsList.BinaryInsert(tag);
                    int listIndex = this.serializableTagsList.BinarySearch(tag);
                    // Update the serializable equivalent in sync.
                    if (listIndex < 0)
                    {
                        // A negative BinarySearch result is the complement of the insertion point;
                        // for example -3 gives 2, which keeps the copy sorted.
                        listIndex = ~listIndex;
                        this.serializableTagsList.Insert(listIndex, tag);
                    }
                }
            }
        }

        /// <summary>
        /// Clear tags
        /// </summary>
        public void Clear()
        {
            this.tagsList.Clear();
            this.serializableTagsList.Clear();
        }
        public bool Contains(StaticString tag)
        {
            lock (this.tagsList)
            {
                int idx = this.tagsList.BinarySearch(tag);
                return idx >= 0;
            }
        }
        public bool Contains(int tagHandle)
        {
            lock (this.tagsList)
            {
                int idx = this.tagsList.BinarySearch(tagHandle);
                return idx >= 0;
            }
        }
        /// <summary>
        /// Returns true only when every tag of the argument is present here, so an empty argument
        /// always gives true.
        /// </summary>
        public bool Contains(Tags tag)
        {
            int count = tag.tagsList.Count;
            for (int i = 0; i < count; i++)
            {
                int index = this.tagsList.BinarySearch(tag.tagsList.Data[i]);
                if (index < 0)
                    return false;
            }
            return true;
        }
        public void ParseTags(string tags)
        {
            // Splits on a comma only; "red, blue" gives "red" and " blue", and AddTag then trims
            // the second to "blue".
            string[] tagArray = tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < tagArray.Length; ++j)
            {
                AddTag(tagArray[j]);
            }
        }


        /// <summary>
        /// Parses tags in <c>tags</c>, splitting it at each <c>separator</c> char occurence and adding the result as tags
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="separator"></param>
        public void Parse(string tags, char separator)
        {
            string[] tagArray = tags.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < tagArray.Length; ++j)
            {
                AddTag(tagArray[j]);
            }
        }

        /// <summary>
        /// Uses Convert.ChangeType so that enums and other values give their string form. Any
        /// element whose conversion or addition throws is skipped without notice.
        /// </summary>
        public void ParseTags(params object[] tags)
        {
            for (int i = 0; i < tags.Length; ++i)
            {
                try
                {
                    // Ensure that enum values are respected instead of the converted integer values
                    string convertedTag = (string)Convert.ChangeType(tags[i], typeof(string));

                    AddTag(convertedTag);
                }
                catch
                {
                }
            }
        }

        public void RemoveTag(StaticString tag)
        {
            lock (this.tagsList)
            {
                tagsList.BinaryRemove(tag);

                // Update the serializable equivalent in sync.
                int listIndex = this.serializableTagsList.BinarySearch(tag);
                if (listIndex >= 0)
                {
                    this.serializableTagsList.RemoveAt(listIndex);
                }
            }
        }
        /// <summary>
        /// Builds the separator-joined text under the tagsList lock; an empty set gives an empty
        /// string.
        /// </summary>
        public string ToString(string separator)
        {
            StringBuilder stringBuilder = new StringBuilder();

            lock (this.tagsList)
            {
                for (int i = 0; i < this.tagsList.Count; ++i)
                {
                    if (i > 0)
                        stringBuilder.Append(separator);
                    stringBuilder.Append((string)tagsList.Data[i]);
                }
            }

            return stringBuilder.ToString();
        }
        public override string ToString()
        {
            // Joins with a comma and a space, for example "blue, red", for display;
            // XmlSerializableTags uses the bare comma.
            return ToString(Separator + " "); 
        }
        #endregion
        #region ISerializable Implementation

        void ISerializable.SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            // Nothing
        }

        void ISerializable.SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            // In Read mode this replaces serializableTagsList with the deserialized list; in other
            // modes it writes the current list.
            serializableTagsList = serializer.SerializeElement<StaticString>("TagsList", serializableTagsList, "Tag");
            if (serializer.Mode == Serializer.SerializationMode.Read)
            {
                // Rebuilds the lookup list from the list just read, so that Contains and the
                // indexer match the loaded data.
                tagsList.Clear();
                for (int i = 0; i < serializableTagsList.Count; i++)
                    tagsList.BinaryInsert(serializableTagsList[i]);
            }
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Adds the tag_ non serializable.
        /// </summary>
        /// <param name="tag">The tag.</param>
        internal void AddTag_NonSerializable(StaticString tag)
        {
            // Adds to the lookup list only. Tags added here appear in ToString and
            // XmlSerializableTags, but SerializeElements does not write them.
            lock (this.tagsList)
                this.tagsList.BinaryInsert(tag);
            return;
        }
        #endregion
    }
}
