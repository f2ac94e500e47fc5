// Stand-in for the game's Assets.Code.Data types, written from the add-on's callers.
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    /// <summary>
    /// Stand-in for the game's IReadDataContextValue.
    /// </summary>
    public interface IReadDataContextValue
    {
        bool BoolValue { get; }
        DataContextValue.DataType CurrentDataType { get; }
        float FloatValue { get; }
        int IntValue { get; }
        string Key { get; }
        string StringValue { get; }
    }

    /// <summary>
    /// One keyed value of a data context.
    /// </summary>
    public class DataContextValue : IReadDataContextValue
    {
        /// <summary>
        /// Kinds of value. The add-on spells the integer and float kinds several ways; each
        /// spelling is an alias of one kind.
        /// </summary>
        public enum DataType
        {
            STRING,
            INT,
            INTEGER = INT,
            Integer = INT,
            FLOAT,
            Float = FLOAT,
            BOOL
        }

        public bool BoolValue { get; set; }
        public DataType CurrentDataType { get; set; }
        public float FloatValue { get; set; }
        public int IntValue { get; set; }
        public string Key { get; set; }
        public string StringValue { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's DataContextBhv: the keyed values a screen displays.
    /// </summary>
    public class DataContextBhv : MonoBehaviour
    {
        // The add-on looks the value list up under each of these names; all of them hold the
        // same list.
        private readonly List<IReadDataContextValue> m_dataValues = new List<IReadDataContextValue>();
        private readonly List<IReadDataContextValue> values;
        private readonly List<IReadDataContextValue> m_orderedValues;
        private readonly List<IReadDataContextValue> m_readDataContextValues;
        private readonly List<IReadDataContextValue> m_dataContextValues;

        public DataContextBhv()
        {
            values = m_dataValues;
            m_orderedValues = m_dataValues;
            m_readDataContextValues = m_dataValues;
            m_dataContextValues = m_dataValues;
        }

        public void SetValue(IReadDataContextValue value)
        {
            m_dataValues.RemoveAll(existing => existing.Key == value.Key);
            m_dataValues.Add(value);
        }

        public IReadDataContextValue GetValue(string key)
        {
            return m_dataValues.Find(value => value.Key == key);
        }

        public bool GetBoolValue(string key)
        {
            IReadDataContextValue value = GetValue(key);
            return value != null && value.BoolValue;
        }

        public string GetStringValue(string key)
        {
            return GetValue(key)?.StringValue;
        }
    }

    /// <summary>
    /// Stand-in for the game's GameOverScoreLabelBhv.
    /// </summary>
    public class GameOverScoreLabelBhv : MonoBehaviour
    {
        private DataContextBhv dataContext;
    }
}
