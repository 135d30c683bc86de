using MMORPG.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

// A partida: registra as cenas (as build settings do Unity) e roda o player na "Login".
SceneManager.Register("Login", LoginScene.Build);
SceneManager.Register("Game", GameScene.Build);
Player.Run("Login");
