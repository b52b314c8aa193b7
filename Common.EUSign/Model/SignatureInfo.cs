/*
 * Signer details read from a signature, such as signing time, name, position, organization, state
 * codes, certification center and key number, carried by a successful SignatureResult.
 */
using System;

namespace Common.EUSign.Model
{
	public class SignatureInfo
	{
		public DateTime DateSign { get; set; }

		public string UserSign { get; set; }

		public string Email { get; set; }

		public string Post { get; set; }

		public string Organization { get; set; }

		public string City { get; set; }

		public string OrganizationStateCode { get; set; }

		public string UserStateCode { get; set; }

		public string KeyCertificationCenter { get; set; }

		public string KeyNumber { get; set; }
	}
}
