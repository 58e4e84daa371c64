/*
 * Checks the key types: parsing text into ModelKey, GeminiKey and DualKey; equality and ordering
 * within and across key types; IndexKey; and ModelKey.BuildGuid. For BuildGuid it checks that
 * results depend only on owner, type and index, including under concurrent calls. It also checks
 * the default mask and gateway of IPInterface.
 */
using System;
using System.Net;
using System.Threading;
using Tellera.Core;
using Xunit;

namespace Tellera.Tests
{
	public class KeyTests
	{
		const string Owner = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
		const string Inner = "0f8fad5b-d9cb-469f-a165-70867728950e";

		[Fact]
		public void ModelKeysParseFromTheirText()
		{
			Assert.Equal(new ModelKey(new Guid(Inner)), ModelKey.CreateModelKeyFromString(Inner));
			// A trailing -A gives a GeminiKey with true and -b one with false, so a lowercase
			// letter is accepted too.
			Assert.Equal(new GeminiKey(true, new Guid(Inner)), ModelKey.CreateModelKeyFromString(Inner + "-A"));
			Assert.Equal(new GeminiKey(false, new Guid(Inner)), ModelKey.CreateModelKeyFromString(Inner + "-b"));
			// Empty text yields a key of Guid.Empty, while unparseable text or an unknown suffix
			// letter yields null.
			Assert.Equal(new ModelKey(Guid.Empty), ModelKey.CreateModelKeyFromString(""));
			Assert.Null(ModelKey.CreateModelKeyFromString("garbage"));
			Assert.Null(ModelKey.CreateModelKeyFromString(Inner + "-C"));

			// Text split by "::" becomes a DualKey: the left Guid is Id, the right part is parsed
			// as its parent key, and ToString rebuilds the same text.
			DualKey dual = (DualKey)ModelKey.CreateModelKeyFromString(Owner + "::" + Inner + "-A");
			Assert.Equal(new Guid(Owner), dual.Id);
			Assert.Equal(new GeminiKey(true, new Guid(Inner)), dual.ParentKey);
			Assert.Equal(Owner + "::" + Inner + "-A", dual.ToString());

			ModelKey same = ModelKey.CreateModelKeyFromString(Owner + "::" + Owner);
			// The same Guid on both sides still gives a DualKey, not a plain ModelKey.
			Assert.Equal(new DualKey(new ModelKey(new Guid(Owner)), new Guid(Owner)), same);
		}

		[Fact]
		public void KeysCompareByTypeAndValue()
		{
			Guid id = new Guid(Inner);
			ModelKey plain = new ModelKey(id);

			Assert.True(plain == new ModelKey(id));
			// Keys of different types are unequal even with the same Guid, and comparing across
			// types throws ArgumentException.
			Assert.False(plain.Equals(new GeminiKey(true, id)));
			// For the same Guid, a GeminiKey with false sorts before one with true, and plain keys
			// order by their Guid.
			Assert.True(new GeminiKey(false, id).CompareTo(new GeminiKey(true, id)) < 0);
			Assert.True(plain.CompareTo(new ModelKey(new Guid(Owner))) < 0);
			Assert.Equal(new DualKey(plain, new Guid(Owner)), new DualKey(new ModelKey(id), new Guid(Owner)));
			Assert.NotEqual(new DualKey(plain, new Guid(Owner)), new DualKey(new GeminiKey(true, id), new Guid(Owner)));
			Assert.Throws<ArgumentException>(() => new GeminiKey(true, id).CompareTo(plain));

			Assert.Equal(new IndexKey(3), new IndexKey(3));
			Assert.True(new IndexKey(2).CompareTo(new IndexKey(3)) < 0);
			Assert.Equal("3", new IndexKey(3).ToString());
		}

		[Fact]
		public void BuildGuidIsStableForOwnerTypeAndIndex()
		{
			Guid owner = Guid.NewGuid();
			Guid first = ModelKey.BuildGuid(owner, "String", 1);

			// A type name, a Type and an instance of that type all give the same Guid, as do the
			// index 1 and the text "1"; changing the index or the owner changes it.
			Assert.Equal(first, ModelKey.BuildGuid(owner, typeof(string), "1"));
			Assert.Equal(first, ModelKey.BuildGuid(owner, (object)"any string", 1));
			Assert.NotEqual(first, ModelKey.BuildGuid(owner, "String", 2));
			Assert.NotEqual(first, ModelKey.BuildGuid(Guid.NewGuid(), "String", 1));

			// Threads building the same keys at once get one Guid for each
			Guid[][] built = { new Guid[10000], new Guid[10000] };
			Thread[] threads = new Thread[built.Length];
			for(int t = 0; t < threads.Length; t++)
			{
				Guid[] mine = built[t];
				threads[t] = new Thread(() => { for(int i = 0; i < mine.Length; i++) mine[i] = ModelKey.BuildGuid(owner, "Thread", i); });
			}
			foreach(Thread thread in threads)
				thread.Start();
			foreach(Thread thread in threads)
				thread.Join();
			// Two threads each build 10,000 keys at once, and their arrays must match index for
			// index.
			Assert.Equal(built[0], built[1]);
		}

		[Fact]
		public void IPInterfaceDefaultsMaskByClassAndGateway()
		{
			Assert.Equal(IPAddress.Parse("255.0.0.0"), new IPInterface(IPAddress.Parse("10.1.2.3")).NetMask);
			Assert.Equal(IPAddress.Parse("255.0.0.0"), new IPInterface(IPAddress.Parse("100.1.2.3")).NetMask);
			Assert.Equal(IPAddress.Parse("255.255.0.0"), new IPInterface(IPAddress.Parse("172.16.0.1")).NetMask);
			Assert.Equal(IPAddress.Parse("255.255.255.0"), new IPInterface(IPAddress.Parse("192.168.1.1")).NetMask);
			// A missing gateway defaults to the broadcast address 255.255.255.255.
			Assert.Equal(IPAddress.Broadcast, new IPInterface(IPAddress.Parse("192.168.1.1")).DefaultGateway);

			// A mask and gateway that are passed in are kept as given.
			IPInterface given = new IPInterface(IPAddress.Parse("10.0.0.2"), IPAddress.Parse("255.255.255.128"), IPAddress.Parse("10.0.0.1"));
			Assert.Equal(IPAddress.Parse("255.255.255.128"), given.NetMask);
			Assert.Equal(IPAddress.Parse("10.0.0.1"), given.DefaultGateway);
		}
	}
}
