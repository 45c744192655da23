// Id comparer: ObjectId keys for dictionaries, the counterpart of GuidComparer.
using System.Collections.Generic;
using MongoDB.Bson;

namespace Tanktastic {
	public class ObjectIdComparer : IEqualityComparer<ObjectId> {
		public bool Equals(ObjectId a, ObjectId b) {
			return a == b;
		}

		public int GetHashCode(ObjectId id) {
			return id.GetHashCode();
		}
	}
}
