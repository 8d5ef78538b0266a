/*
 * Turns a scope state into key/value pairs whose keys are prefixed with "$", which the provider's
 * enricher later collects into the Scope property.
 */
using System.Collections;
using System.Text.Json;

namespace Moonlit.Logging.Serilog;

internal class JsonScope : IEnumerable<KeyValuePair<string, object?>>
{
    private List<KeyValuePair<string, object?>> _attrs;

    public JsonScope(object state)
    {
        _attrs = new List<KeyValuePair<string, object?>>();


        if (state is IEnumerable<KeyValuePair<string, object?>> keyValuePairs)
        {
            foreach (KeyValuePair<string, object?> pair in keyValuePairs)
            {
                _attrs.Add(new KeyValuePair<string, object?>($"${pair.Key}", pair.Value));
            }
        }
        else
        {
            // Other states are round-tripped through System.Text.Json, so an anonymous new {
            // OrderId = 7 } becomes "$OrderId" with a JsonElement value; a state whose JSON is not
            // an object makes Deserialize throw.
            var properties = JsonSerializer.Deserialize<Dictionary<string, object?>>(JsonSerializer.Serialize(state))!;
            foreach (KeyValuePair<string, object?> pair in properties)
            {
                _attrs.Add(new KeyValuePair<string, object?>($"${pair.Key}", pair.Value));
            }
        }
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator()
    {
        return _attrs.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
