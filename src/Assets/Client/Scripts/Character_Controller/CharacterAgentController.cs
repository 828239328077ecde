/*
 * On each left mouse click, casts a ray from the main camera through the cursor and, if it hits a
 * collider within 100 units, sends this object's NavMeshAgent to the hit point.
 */
using UnityEngine;
using UnityEngine.AI;

public class CharacterAgentController : MonoBehaviour
{
    private NavMeshAgent agent;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100))
            {
                agent.SetDestination(hit.point);
            }
        }
    }
}
