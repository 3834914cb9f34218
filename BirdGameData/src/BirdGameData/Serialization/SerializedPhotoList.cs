/*
 * JSON wrapper for a list of strings, stored under "content".
 */
using System.Collections.Generic;
using Godot;
using Newtonsoft.Json;

namespace BirdGameData.Serialization
{
    public class SerializedPhotoList
    {
        [JsonProperty("content")]
        public List<string> Content { get; set; } = [];
    }
}
