// スタブ：外部ライブラリ DynamicJson (Codeplex.Data) の代替実装。
// 本物のライブラリはここでは入手できないため、本プログラムの呼び出し箇所が使う機能だけを
// .NET Framework 標準の JSON リーダー／ライター (JsonReaderWriterFactory) の上に実装している。
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Codeplex.Data
{
    /// <summary>
    /// JSONをdynamicで読み書きするクラス
    /// </summary>
    public class DynamicJson : DynamicObject
    {
        /// <summary>
        /// JSONのXML表現（JsonReaderWriterFactoryの対応付けに従う）
        /// </summary>
        private readonly XElement _element;

        private DynamicJson(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// JSON文字列を解析する
        /// </summary>
        /// <param name="json">JSON文字列</param>
        /// <returns>dynamicで操作できるJSON</returns>
        public static dynamic Parse(string json)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return new DynamicJson(XElement.Load(reader));
            }
        }

        /// <summary>
        /// メンバーを読む。存在しない場合はバインドに失敗させる
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var child = _element.Element(binder.Name);
            result = child == null ? null : toValue(child);
            return child != null;
        }

        /// <summary>
        /// メンバーを文字列として追加または置換する
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            _element.SetElementValue(binder.Name, value);
            // Every value set here is stored with JSON type string, whatever its .NET type, so a
            // number or boolean comes back out of ToString quoted. The real DynamicJson writes
            // numbers, booleans, null and nested objects with their own JSON types.
            _element.Element(binder.Name).SetAttributeValue("type", "string");
            return true;
        }

        /// <summary>
        /// JSON文字列を返却する
        /// </summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false))
                {
                    _element.WriteTo(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object toValue(XElement element)
        {
            switch ((string)element.Attribute("type"))
            {
                case "number":
                    return double.Parse(element.Value, CultureInfo.InvariantCulture);
                case "boolean":
                    return bool.Parse(element.Value);
                case "null":
                    return null;
                case "object":
                case "array":
                    return new DynamicJson(element);
                default:
                    return element.Value;
            }
        }
    }
}
