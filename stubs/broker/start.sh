#!/bin/bash
# Starts the real RabbitMQ broker (Debian's rabbitmq-server) on this machine and adds the login
# that 005 IO AccessCredentials.RabbitMQ holds. Not a stand-in: the services talk to this broker.
set -e
if ! rabbitmqctl -q status >/dev/null 2>&1; then
    rabbitmq-server -detached
    for i in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 2; done
fi
USER_NAME=nemo
PASSWORD='<rabbitmq-password>'
rabbitmqctl -q add_user "$USER_NAME" "$PASSWORD" 2>/dev/null || rabbitmqctl -q change_password "$USER_NAME" "$PASSWORD"
rabbitmqctl -q set_permissions -p / "$USER_NAME" '.*' '.*' '.*'
echo "broker up"
