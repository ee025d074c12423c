// Stands in for the JSONObject library: a JSON tree parsed and printed with System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public float n;
    public long i;
    public bool useInt;
    public bool b;

    public JSONObject()
    {
    }

    public JSONObject(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return;
        }
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                Read(document.RootElement);
            }
        }
        catch (JsonException)
        {
            type = Type.NULL;
            list = null;
            keys = null;
        }
    }

    public float f
    {
        get { return n; }
    }

    public void AddField(string name, bool value)
    {
        AddField(name, new JSONObject { type = Type.BOOL, b = value });
    }

    public void AddField(string name, string value)
    {
        AddField(name, value == null ? new JSONObject() : new JSONObject { type = Type.STRING, str = value });
    }

    public void AddField(string name, int value)
    {
        AddField(name, new JSONObject { type = Type.NUMBER, n = value, i = value, useInt = true });
    }

    public void AddField(string name, float value)
    {
        AddField(name, new JSONObject { type = Type.NUMBER, n = value, i = (long)value });
    }

    public void AddField(string name, JSONObject value)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            keys = new List<string>();
            list = new List<JSONObject>();
        }
        keys.Add(name);
        list.Add(value);
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.Contains(name);
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public string Print(bool pretty = false)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty }))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void Read(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                keys = new List<string>();
                list = new List<JSONObject>();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    JSONObject child = new JSONObject();
                    child.Read(property.Value);
                    keys.Add(property.Name);
                    list.Add(child);
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    JSONObject child = new JSONObject();
                    child.Read(item);
                    list.Add(child);
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = (float)element.GetDouble();
                useInt = element.TryGetInt64(out i);
                if (!useInt)
                {
                    i = (long)n;
                }
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.GetBoolean();
                break;
        }
    }

    private void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int index = 0; index < list.Count; index++)
                {
                    writer.WritePropertyName(keys[index]);
                    list[index].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list)
                {
                    item.Write(writer);
                }
                writer.WriteEndArray();
                break;
            case Type.STRING:
                writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                if (useInt)
                {
                    writer.WriteNumberValue(i);
                }
                else
                {
                    writer.WriteNumberValue(n);
                }
                break;
            case Type.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }
}
