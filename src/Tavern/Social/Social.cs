/*
 * Hands the static Token to callback at once; it is null until something assigns it.
 */
using UnityEngine;
using System;

namespace Tavern.Social
{
	public static class Social
	{

		public static string Token;

		public static void FcmToken(Action<string> callback){
			callback (Token);
		}
	}
}
