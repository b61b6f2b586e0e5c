/*
 * Posts a caller-built JSON string as analytics and records only whether it was accepted: a 200
 * sets Complete, a transport error copies its text, and other codes throw.
 */
using System;
using Ixvalin.WebApi;
using UnityEngine;

namespace Ixvalin.WebApi
{
	public sealed class SendAnalytics : WebRequest
	{
		public SendAnalytics(string json) : base(JsonPost("https://api.arservice.example/analytics", json))
		{
		}

		protected override void OnComplete()
		{
			if (request.responseCode == 200)
			{
				Complete = true;
			}
			else if (request.isError)
			{
				this.ErrorString = request.error;
			}
			else
			{
				throw new NotImplementedException("Invalid status code: " + request.responseCode);
			}
		}
	}
}
