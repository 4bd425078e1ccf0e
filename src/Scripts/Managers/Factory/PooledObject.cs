using UnityEngine;

namespace BrataRen.MergeKingdom.Core
{
    /// <summary>
    /// 폴링 된 게임오브젝트를 가지고 있는 컴포넌트
    /// 팩토리에 의해 관리된다.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public PoolPolicy poolPolicy;

        private ObjectFactory.ObjectPool pool;
        
        public void SetPoolObject(ObjectFactory.ObjectPool pool)
        {
            this.pool = pool;
        }

        public ObjectFactory.ObjectPool Pool { get { return pool; } }
        
        // 비활성화될 때 풀에 반환한다.
        private void OnDisable()
        {
            // Only the ON_DISABLE policy returns the object automatically when disabled.
            if(poolPolicy != PoolPolicy.ON_DISABLE)
                return;

            // Objects never given a pool are simply left disabled.
            if(pool == null)
                return ;

            pool.ReturnObject(gameObject);
        }
    }
}
