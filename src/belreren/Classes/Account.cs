/*
 * Holds one account's connection details as plain settable strings, with no validation or
 * behaviour of its own.
 */
namespace belreren.Classes {
	public class Account {
		public string Name {
			get;
			set;
		}
		public string Poster {
			get;
			set;
		}
		public string Address {
			get;
			set;
		}
		public string Mac {
			get;
			set;
		}
		public string Username {
			get;
			set;
		}
		public string Password {
			get;
			set;
		}
	}
}
