/*
 * Spawn data for one enemy: its category, its start position and a current position that only
 * moves left at a fixed speed. Grid-coordinate constructors convert through GridHelper, while the
 * float constructor takes world positions as given; Gob, Orc and Slime build the common cases.
 */
using UnityEngine;
using Telreto.ProjectD.Content.Helpers;
using Telreto.ProjectD.Content.Types;
namespace Telreto.ProjectD.Content.Infos
{
    public class EnemyRegenInfo
    {
        private float _movingSpeed;
        public Vector3 InitPos = Vector3.zero;
        public Vector3 CurPos = Vector3.zero;
        public string EnemyCategory = string.Empty;
        public int StatLevel = 1;
        public RunGameMode RunGameMode;
        public string MapTheme = string.Empty;

        // 정지되어있는 적(슬라임) 정보 리젠 데이터
        public EnemyRegenInfo(string enemyCategory, int coordX, int coordY)
        {
            EnemyCategory = enemyCategory;

            float posX = GridHelper.ConvertCoordXToPositionX(coordX);
            float posY = GridHelper.ConvertCoordYToPositionY(coordY);
            InitPos.x = posX;
            InitPos.y = posY;
            // Vector3 is a value type, so CurPos starts as a copy and later moves leave InitPos
            // unchanged; Z stays 0 in every constructor.
            CurPos = InitPos;
        }

        /// <summary>
        /// Speed is left at 0 here, so UpdatePosition never moves this enemy.
        /// </summary>
        public EnemyRegenInfo(string enemyCategory, float posX, float posY)
        {
            EnemyCategory = enemyCategory;
            InitPos.x = posX;
            InitPos.y = posY;
            CurPos = InitPos;
        }

        // 이동하는 적(고블린이나 오크) 정보 리젠 데이터
        public EnemyRegenInfo(int coordX, int coordY, string enemyCategory, float movingSpeed)
        {
            float posX = GridHelper.ConvertCoordXToPositionX(coordX);
            float posY = GridHelper.ConvertCoordYToPositionY(coordY);
            InitPos.x = posX;
            InitPos.y = posY;
            CurPos = InitPos;
            EnemyCategory = enemyCategory;

            _movingSpeed = movingSpeed;
        }

        public void UpdatePosition(float deltaTime)
        {
            // Gob(3, 1) starts at x 6.6 with speed 3, so after 0.5 s CurPos.x is 5.1.
            CurPos.x -= _movingSpeed * deltaTime;
        }

        public static EnemyRegenInfo Gob(int x, int y)
        {
            return new EnemyRegenInfo(x, y, "goblin", 3);
        }

        public static EnemyRegenInfo Orc(int x, int y)
        {
            return new EnemyRegenInfo(x, y, "orc", 3);
        }

        public static EnemyRegenInfo Slime(int x, int y)
        {
            return new EnemyRegenInfo(x, y, "slime", 0f);
        }
    }
}
