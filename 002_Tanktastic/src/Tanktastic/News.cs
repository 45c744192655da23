// News item: one entry of the news list shown on the login screen.
using System;
using uLink;

namespace Tanktastic {
	public class News {
		public string title = string.Empty;
		public string content = string.Empty;
		/// <summary>
		/// date has no initializer, so a News built by the parameterless constructor holds
		/// DateTime's default value until it is set.
		/// </summary>
		public DateTime date;

		public News() { }

		public News(string title, string content, DateTime date) {
			this.title = title;
			this.content = content;
			this.date = date;
		}

		/// <summary>
		/// Writes title, content and date in that order, and Deserializer reads them back in the
		/// same order, so a change to one must be made to the other.
		/// </summary>
		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			News news = (News)value;
			stream.WriteString(news.title);
			stream.WriteString(news.content);
			stream.WriteDateTime(news.date);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new News {
				title = stream.ReadString(),
				content = stream.ReadString(),
				date = stream.ReadDateTime()
			};
		}
	}
}
