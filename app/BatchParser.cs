/*
 * Turns a server reply shaped as an object with a Batches array into Batch objects. Numbers are
 * parsed with the invariant culture, so decimal points read the same on any machine locale. Every
 * accessor first checks that a reply was parsed, so empty input yields no batches and a null Batch
 * rather than an error. ToJson writes with the same settings, so its output reads back the same
 * way.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class BatchParser
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Culture = CultureInfo.InvariantCulture
        };

        private readonly IEnumerable<Batch> _batches;
        private readonly JObject _batchWrapper;

        public BatchParser(string batchData)
        {
            // Null or empty data leaves both fields null, which BatchIsValid reports as false.
            if (string.IsNullOrEmpty(batchData))
                return;

            _batchWrapper = JObject.Parse(batchData);
            var batchJson = _batchWrapper.SelectToken("Batches").ToString();
            _batches = JsonConvert.DeserializeObject<IEnumerable<Batch>>(batchJson, Settings);

        }

        public IEnumerable<Ingredient> Ingredients
        {
            get
            {
                if (BatchIsValid())
                    return Batch?.Ingredients ?? Enumerable.Empty<Ingredient>();
                return Enumerable.Empty<Ingredient>();
            }
        }

        /// <summary>
        /// Only the first batch of the array, or null when it is empty; Ingredients reads from this
        /// same batch.
        /// </summary>
        public Batch Batch
        {
            get
            {
                if (BatchIsValid())
                    return _batches.FirstOrDefault();
                return null;
            }
        }

        public IEnumerable<Batch> Batches
        {
            get
            {
                if (BatchIsValid())
                    return _batches;
                return Enumerable.Empty<Batch>();
            }
        }

        public bool BatchIsValid()
        {
            return _batchWrapper != null;
        }

        public static string ToJson (Batch batch) {
            return JsonConvert.SerializeObject(batch, Settings);
        }
    }
}
