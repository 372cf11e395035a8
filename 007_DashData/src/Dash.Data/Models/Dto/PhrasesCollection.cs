/*
 * Stores language phrases as a three-level cascade: a collection, one Phrases row, then Phrase
 * rows. Each Phrase carries its language, English and foreign text, script and audio, plus local
 * download fields.
 */
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensionsAsync.Extensions;

namespace Dash.Data.Models.Dto
{
    public class PhrasesCollection : BaseDto
    {
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("phrases")]
        public Phrases Phrases { get; set; }
    }

    public class Phrases : BaseDto
    {
        [ForeignKey(typeof(PhrasesCollection))]
        public int PhrasesCollectionId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        [JsonProperty("phrase")]
        public Phrase[] Phrase { get; set; }
    }
    
    public class Phrase : BaseDto
    {
        [ForeignKey(typeof(Phrases))]
        public int PhrasesId { get; set; }
        
        [JsonProperty("language")]
        public string Language { get; set; }
        
        [JsonProperty("english")]
        public string English { get; set; }
        
        [JsonProperty("foreign")]
        public string Foreign { get; set; }
        
        [JsonProperty("script")]
        public string Script { get; set; }
        
        [JsonProperty("audio")]
        public string Audio { get; set; }
        
        public string LocalPath { get; set; }

        public string FileName { get; set; }

        public bool HasBeenDownloaded { get; set; }
        
        private string _icon = string.Empty;
        [SQLite.Ignore]
        public string Icon
        {
            get
            {
                // Recomputed from HasBeenDownloaded on every read, so a value given to the setter
                // is replaced at the next get. The setter's effect is to raise PropertyChanged so
                // bound views read the icon again.
                _icon = HasBeenDownloaded ? "ic_volume_on.png" : "ic_volume_off.png";
                return _icon;
            }
            set
            {
                _icon = value;
                OnPropertyChanged();
            }
        }
    }
}
