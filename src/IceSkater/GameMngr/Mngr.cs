using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using MonoGame.Extended;
using MonoGame.Extended.Collisions;

using IceSkater.GameObjects;
using IceSkater.Interfaces;
using IceSkater.GameObjects.Entities;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IceSkater.GameMngr
{
    internal class Mngr
    {
        //Agro
        private int iSkaters = 12;
        public List<Skater> skaters = new();
        public List<IEntity> _entities = new();
        public readonly Random Random = new Random(Guid.NewGuid().GetHashCode());

        //timer
        public double timer = 2;
        public double maxTime = 2;
        public int nextSpeed = 200;

        //Funkitons
        public bool inGame = false;
        public double totalTime = 0;

        public void conUpdate(GameTime gameTime, GameControl gameControl, int MapWidth, int MapHeight)
        {
            //conditional Update

            if (inGame)
            {
                timer -= gameTime.ElapsedGameTime.TotalSeconds;
                totalTime += gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                var state = Keyboard.GetState();

                if (state.IsKeyDown(Keys.Enter))
                {
                    inGame = true;
                    totalTime = 0;
                    timer = 2;
                    maxTime = 2;
                    nextSpeed = 200;

                    _entities.ForEach(gameControl._collisionComponent.Remove);
                    _entities.Clear();
#if DEBUG
                    System.Diagnostics.Debug.Print(" ENTER ");
#endif

                    for (int ite = 0; ite < iSkaters; ite++)
                    {
                        int eSize = this.Random.Next(30, 40);
                        var pos = new Point2(Random.Next(50, MapWidth - 50), Random.Next(50, MapHeight - 50));

                        if (ite % 2 == 0)
                        {
                            _entities.Add(new CubeEntity(gameControl, new RectangleF(pos, new Size2(eSize, eSize))));
                        }
                        else
                        {
                            eSize = 25;
                            _entities.Add(new BallEntity(gameControl, new CircleF(pos, eSize)));
                        }
                    }

                    foreach (IEntity entity in _entities)
                    {
                        gameControl._collisionComponent.Insert(entity);
                    }

                    gameControl._spriteBatch.Begin();
                    gameControl.NewEndPos();
                    gameControl._spriteBatch.End();
                }
            }
        }
    }
}
