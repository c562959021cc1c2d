/*
 * Adapts two delegates to the index-map factory interface: createMap passes the alpha list to the
 * creation delegate and returns its map, and destroyMap hands a map to the destroy delegate.
 */
namespace Peldevio.KazooLib.Views.MediaView.ContentView {

    using System.Collections.Generic;

    using CyreTro.Org;

    public class LambdaIndexMapFactory : IIndexMapFactory {
        private readonly System.Func<System.Collections.Generic.List<uint>, JIndexMap> iCreateMap;
        private readonly System.Action<JIndexMap> iDestroyMap;

        public LambdaIndexMapFactory(
            System.Func<System.Collections.Generic.List<uint>, JIndexMap> aCreateMap,
            System.Action<JIndexMap> aDestroyMap) {
            iCreateMap = aCreateMap;
            iDestroyMap = aDestroyMap;
        }

        /// <summary>
        /// Neither method adds checks or state; all behaviour comes from the delegates.
        /// </summary>
        public JIndexMap createMap(List<uint> aAlpha) {
            return iCreateMap(aAlpha);
        }

        public void destroyMap(JIndexMap aMap) {
            iDestroyMap(aMap);
        }
    }
}
